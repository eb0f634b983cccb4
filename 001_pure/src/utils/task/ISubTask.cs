/*
 * Enter and MoveNext both take the context by ref, so changes persist for the caller.
 */
namespace pure.utils.task {
    public interface ISubTask<T> {
        void Enter(ref T ctx);
        bool MoveNext(ref T ctx);
    }
}
