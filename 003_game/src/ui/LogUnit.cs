/*
 * Defines the unit a log pool queues, plus a unit that opens a panel and keeps running until that
 * panel closes.
 */
namespace game.ui
{
    using System.Collections;
    using game.mediator;

    /// <summary>
    /// 原子信息
    /// </summary>
    public abstract class LogUnit
    {
        internal LogPool pool { get; set; }
        internal abstract void Start();
        internal abstract void Stop();
        internal abstract bool SameTo(LogUnit rhs);
        internal abstract bool MoveNext();
    }

    public class Log_Panel : LogUnit
    {
        private IEnumerator _process;
        private MediatorCore _med;

        private readonly string _panel;
        private readonly object _arg;

        /// <summary>
        /// Matches by panel name and by reference identity of the argument, the same test SameTo
        /// uses.
        /// </summary>
        public bool Equals(string p, object o) => _panel == p && o == _arg;

        public Log_Panel(string panel, object arg)
        {
            _panel = panel;
            _arg = arg;
        }

        internal override void Start()
        {
            _process = show_panel();
        }

        internal override void Stop()
        {
            if (_med != null)
            {
                _med.Hide();
                _med = null;
            }
        }

        internal override bool SameTo(LogUnit rhs)
        {
            var u = rhs as Log_Panel;
            if (ReferenceEquals(u, null)) return false;

            return u._panel == _panel && u._arg == _arg;
        }

        internal override bool MoveNext()
        {
            // Returns false before Start and after the panel closes, which tells the pool the unit
            // is done.
            return _process != null && _process.MoveNext();
        }

        private IEnumerator show_panel()
        {
            _med = PanelManager.Open(_panel, _arg);
            // If the panel cannot be opened or reports an error, the unit ends at once. Otherwise
            // it waits, one step per tick, for the panel to become active and then for it to
            // become inactive again.
            if (_med == null || _med.error) yield break;
            while (!_med.active)
            {
                if (_med.error) yield break;
                yield return null;
            }

            while (_med.active)
            {
                yield return null;
            }

            _process = null;
        }
    }
}
