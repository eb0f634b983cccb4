/*
 * Task run asynchronously or directly, with a completion flag and an elapsed-time print toggle.
 */
namespace pure.utils.task {
    public interface IAsyncTask {
        void RunAsync();
        void Run();
        
        bool printElapseTime { get; set; }

        bool complete { get; }
    }
}
