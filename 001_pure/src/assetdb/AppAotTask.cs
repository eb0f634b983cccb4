/*
 * Base for one startup step. AppAotLoader sets entity, runs Start as a coroutine, and reads
 * progress, error and errmsg during and after it.
 */
using System.Collections;

namespace pure.assetdb
{
    abstract class AppAotTask
    {
        internal AppAotLoader entity;
        protected internal float progress { get; protected set; }
        protected internal bool isDone { get; protected set; }
        protected internal bool error { get; protected set; }
        protected internal string errmsg { get; protected set; }

        internal abstract IEnumerator Start();
    }
}
