/*
 * Lets code await a SynchronizationContext to continue on it. It resumes inline when already on
 * that context, and otherwise posts the continuation to it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

namespace pure.utils.task
{
    public static class ThreadExtensions
    {
        public static SynchronizationContextAwaiter GetAwaiter(this SynchronizationContext scontext)
        {
            return new SynchronizationContextAwaiter(scontext);
        }
    }


    public struct SynchronizationContextAwaiter : INotifyCompletion
    {
        /// <summary>
        /// Built once and shared. The continuation travels as the post state, so each await does
        /// not need a new callback delegate.
        /// </summary>
        private static readonly SendOrPostCallback post_callback = state =>
        {
            Debug.Log("post callback: " + Thread.CurrentThread.ManagedThreadId);
            ((Action)state).Invoke();
        };

        private SynchronizationContext _ctx;

        public SynchronizationContextAwaiter(SynchronizationContext ctx)
        {
            _ctx = ctx;
        }

        /// <summary>
        /// True when awaited from the target context itself, so the continuation runs inline with
        /// no post.
        /// </summary>
        public bool IsCompleted => _ctx == SynchronizationContext.Current;

        public void OnCompleted(Action continuation)
        {
            _ctx.Post(post_callback, continuation);
        }

        /// <summary>
        /// Nothing to return or rethrow, because awaiting only switches context.
        /// </summary>
        public void GetResult()
        {
        }
    }
}
