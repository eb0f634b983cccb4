/*
 * Combines several progress sources into one value for a single progress bar. Added units count
 * their currentValue while they are active. On removal, a unit's totalValue moves into a base
 * amount, so finished work keeps counting after the unit is gone.
 */
using System.Collections.Generic;
using pure.utils.task;

namespace pure.net
{
    public class ProgressCollection : IProgressBar, IProgressable
    {
        /// <summary>
        /// Static, so all collections share one lock.
        /// </summary>
        static readonly object locker = new object();
        List<IProgressable> _unitList = new List<IProgressable>();
        float _baseLoaded;

        /// <summary>
        /// Does nothing; units are counted only after they are passed to Add.
        /// </summary>
        public void Start(IProgressable unit)
        {
        }

        public void Add(IProgressable unit)
        {
            lock (locker)
            {
                if (!_unitList.Contains(unit))
                    _unitList.Add(unit);
            }
        }

        public void Remove(IProgressable unit)
        {
            lock (locker)
            {
                // Example: removing a unit with totalValue 500 raises the base by 500, even if its
                // last currentValue was lower.
                if (_unitList.Remove(unit))
                    _baseLoaded += unit.totalValue;
            }
        }

        public void Update()
        {
            lock (locker)
            {
                currentValue = _baseLoaded;
                foreach (var unit in _unitList)
                    currentValue += unit.currentValue;
                if (progressBar != null)
                    progressBar.Update();
            }
        }

        public void Error(IProgressable unit)
        {
            if (progressBar != null)
                progressBar.Error(unit);
        }

        public void Error(string message)
        {
            if (progressBar != null)
                progressBar.Error(message);
        }

        public bool visible { get; set; }
        public string description { get; set; }
        public float currentValue { get; set; }
        public float totalValue { get; set; }
        public IProgressBar progressBar { get; set; }

        public void SetPhase(int phase)
        {
            if (progressBar != null)
                progressBar.SetPhase(phase);
        }

        /// <summary>
        /// Resets the base and total but keeps the unit list.
        /// </summary>
        public void Clear()
        {
            _baseLoaded = 0f;
            totalValue = 0f;
            if (progressBar != null)
                progressBar.Clear();
        }

        public void Dispose()
        {
        }
    }
}
