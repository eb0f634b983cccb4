/*
 * Single-method contract for work invoked through Call.
 */
namespace pure.utils.task {
    public interface IThreadTask {
        void Call();
    }
}
