/*
 * Progress reporting pair. A progressable unit exposes a description, current and total values,
 * and a settable reference to its bar. A progress bar starts, adds, removes, updates and reports
 * errors for such units, with phase, visibility, clear and dispose controls.
 */
using JetBrains.Annotations;

namespace pure.utils.task
{
    public interface IProgressable {
        string description    { get; }
        
        float currentValue { get; }
        float totalValue   { get; }
        
        [PublicAPI]
        IProgressBar progressBar { get; set;}
    }


    public interface IProgressBar {
        void Start(IProgressable unit);
        void Add(IProgressable unit);
        void Remove(IProgressable unit);
        void Error(IProgressable unit);
        void Error(string   message);
        void Update();

        bool visible { get; set; }

        void SetPhase(int phase);
        void Clear();
        void Dispose();
    }
    
}
