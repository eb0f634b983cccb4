/*
 * Defines the task tree the entry flow is built from. GameTask.Execute pauses at a BreakStep named
 * after the concrete type, then runs the subclass's Run inside an EntryPrint scope, flattening
 * nested enumerators. GameTask_Sequence runs its children one after another, while
 * GameTask_Parallel steps all of them each frame. Both stop at the first child error and copy its
 * message. Children get an indent one deeper than their parent.
 */
using pure.assetdb;
using System.Collections;

namespace game.entry
{
    public abstract class GameTask : ITreeTask
    {
        /// <summary>
        /// Holds a child's running Execute enumerator while a GameTask_Parallel interleaves it; it
        /// is null once the child has finished.
        /// </summary>
        internal IEnumerator proc;

        internal IEnumerator Execute()
        {
            for (IEnumerator e1 = BreakStep.Pause(this.GetType().Name); e1.MoveNext();)
            {
                yield return null;
            }
            using (new EntryPrint(this))
            {
                for (IEnumerator e = Nest(this.Run()); e.MoveNext();)
                {
                    yield return null;
                }
            }
        }

        protected abstract IEnumerator Run();

        // Runs the enumerators a step yields inside it, as an engine coroutine does.
        internal static IEnumerator Nest(IEnumerator e)
        {
            while (e.MoveNext())
            {
                // Works depth-first: a yielded enumerator is drained before the outer one moves
                // on, and every step, nested or not, surfaces as one null. Any other yielded
                // value, such as an engine wait object, becomes a single frame.
                if (e.Current is IEnumerator sub)
                    for (var s = Nest(sub); s.MoveNext();) yield return null;
                else
                    yield return null;
            }
        }

        public int indent { get; set; }

        public float progress { get; protected set; }
        public bool error { get; protected set; }
        public string errmsg { get; protected set; }

        public bool isDone { get; protected set; }

        protected static GameEntity entity => game.central.AppCenter.entity;
    }

    //
    // 多个子任务并行执行
    //
    class GameTask_Parallel : GameTask
    {
        internal GameTask[] tasks;
        protected override IEnumerator Run()
        {
            // All children are started before any of them is advanced.
            foreach (GameTask t in this.tasks)
            {
                t.indent = this.indent + 1;
                t.proc = t.Execute();
            }
            while (true)
            {
                bool ok = true;
                foreach (GameTask t in this.tasks)
                {
                    // Each frame advances every unfinished child once; the loop ends in a frame
                    // where no child advanced.
                    if (t.proc != null)
                    {
                        if (t.proc.MoveNext())
                        {
                            ok = false;
                        }
                        else
                        {
                            t.proc = null;
                        }
                    }
                    // This is checked for finished children too. The first error ends the group at
                    // once, and unfinished children are no longer advanced.
                    if (t.error)
                    {
                        this.isDone = true;
                        this.error = true;
                        this.errmsg = t.errmsg;
                        yield break;
                    }
                }
                if (ok)
                {
                    break;
                }
                yield return null;
            }
            this.isDone = true;
        }
    }

    //
    // 多个子任务串行执行
    //
    class GameTask_Sequence : GameTask
    {
        internal GameTask[] tasks;

        protected override IEnumerator Run()
        {
            // Stops at the first failing child, so later children never start; with no children
            // the sequence ends without yielding.
            foreach (GameTask t in this.tasks)
            {
                t.indent = this.indent + 1;
                for (IEnumerator e = t.Execute(); e.MoveNext();)
                {
                    yield return null;
                }
                if (t.error)
                {
                    this.error = true;
                    this.errmsg = t.errmsg;
                    yield break;
                }
            }
        }
    }
}
