/*
 * Base entity that assigns identities at construction and runs a guarded, one-shot dispose. An id
 * from GUID.GenerateInt64 and a process-wide sequential runtimeId are set in the constructor.
 * Dispose and the finalizer both go through Release, which calls DoDispose at most once, and
 * DoDispose raises disposeEvent.
 */
using pure.ticker;
using pure.utils.events;
using pure.utils.mathTools;
using System;
using System.Threading;

namespace pure.stateMachine.core
{
    public abstract class Entity : IEntity
    {
        static int count;

        protected Entity()
        {
            id = GUID.GenerateInt64();
            disposeEvent = new SimpleEvent();
            // Interlocked keeps the shared counter unique across threads, so the first entity gets
            // 1. The hash code is fixed from this value, so later writes to runtimeId do not
            // change it.
            runtimeId = Interlocked.Increment(ref count);
            _hashCode = runtimeId;
        }
        ~Entity()
        {
            Release(false);
        }

        public long id { get; set; }

        public string name { get; set; }

        public bool isDisposed { get; private set; }

        private bool _willdispose = false;
        public virtual bool willDispose => _willdispose;

        public virtual void MarkWillDispose()
        {
            this._willdispose = true;
        }

        public SimpleEvent disposeEvent { get; private set; }

        public IEntityTicker ticker { get; set; }

        public void Dispose()
        {
            Release(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 释放方法
        /// </summary>
        /// <param name="disposing">true：释放所有资源</param>
        void Release(bool disposing)
        {
            // A second call returns here, and the finally marks the entity disposed even if
            // DoDispose throws.
            if (this.isDisposed) return;
            try
            {
                // Removal from the ticker happens only on explicit Dispose, never from the
                // finalizer.
                if (disposing && this.ticker != null)
                {
                    this.ticker.Remove(this);
                    this.ticker = null;
                }
                DoDispose(disposing);
            }
            finally
            {
                this.isDisposed = true;
            }
        }

        protected virtual void DoDispose(bool disposing)
        {
            if (disposeEvent != null)
            {
                disposeEvent.Invoke();
            }
            disposeEvent = null;
        }

        public int runtimeId { get; set; }

        public abstract void Initialize();

        public abstract void Tick(double now);

        readonly int _hashCode;
        public override int GetHashCode()
        {
            return _hashCode;
        }
    }
}
