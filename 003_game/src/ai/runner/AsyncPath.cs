/*
 * Runs a navigation path search for one entity through ThreadSystem.Run and returns the outcome
 * through pooled Handler objects. A caller takes a Handler through finder and may pass excluded
 * switchers with SetExcluds. It then calls Find, which records the inputs and queues find_now.
 * find_now writes the matching switchers' triangles into a buffer and calls the scene's FindPath.
 * It stores path and error before raising isDone, so a caller that polls isDone can read both once
 * it turns true.
 */
using System;
using System.Collections.Generic;
using game.ai.entity;
using game.mono.mono;
using game.physic;
using pure;
using pure.physic;
using pure.refactor.serialize;
using pure.utils.debug;
using pure.utils.mathTools;
using pure.utils.memory;
using pure.utils.task;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace game.ai.runner
{
    public struct AsyncPath:IDisposable
    {
        private Handler _handler;
        /// <summary>
        /// Takes a Handler from the pool only on first read and keeps it in _handler for later
        /// reads.
        /// </summary>
        internal Handler finder => _handler ?? (_handler = Handler.pool.Get());
        /// <summary>
        /// Releases only when finder was read; _handler is cleared, so a second call does nothing.
        /// </summary>
        void IDisposable.Dispose()
        {
            if(_handler != null) Handler.pool.Release(_handler);
            _handler = null;
        }

        internal class Handler
        {
            static internal readonly ObjectPool<Handler> pool = new ObjectPool<Handler>();
            /// <summary>
            /// Clears the inputs and results before pooling, so a reused Handler starts with isDone
            /// false and no earlier path.
            /// </summary>
            internal static void Back(Handler f)
            {
                f._destiny = Vector3.zero;
                f._start = Vector3.zero;
                f._excludes = null;
                f.path = null;
                f.error = false;
                f.isDone = false;
                
                pool.Release(f);
            }
            internal NavCppPath[] path { get; private set; }
            internal bool error { get; private set; }
            /// <summary>
            /// Volatile because find_now, queued through ThreadSystem.Run, writes it while callers
            /// poll it each tick.
            /// </summary>
            private volatile bool _isDone;
            internal bool isDone { get => _isDone; private set => _isDone = value; }
            private long _id;
            private Vector3 _start;
            private Vector3 _destiny;
            private float _radius;
            private int _loopAdd;
            private IList<NavSwitcher_Dll> _excludes;

            internal Handler Find(IModelEntity entity, Vector3 dst)
            {
                _id = entity.id;
                _loopAdd = entity.data.pathFindLoopAdd;
                findpath(entity.navScene,entity.position, dst, entity.radius);
                return this;
            }

            /// <summary>
            /// Call this before Find, because find_now reads _excludes when the search runs.
            /// </summary>
            internal Handler SetExcluds(IList<NavSwitcher_Dll> excludes)
            {
                _excludes = excludes;
                return this;
            }

            private void findpath(IPhysicScene sc, Vector3 s, Vector3 e, float r)
            {
                _start = s;
                _destiny = e;
                _radius = r;
                // A missing scene ends the search at once with error set, so a caller waiting on
                // isDone stops on its first check.
                if (sc == null)
                {
                    error = true;
                    isDone = true;
                    return;
                }
                error = false;
                isDone = false;
                ThreadSystem.Run(find_now,sc);
            }
            private unsafe void find_now(IPhysicScene sc)
            {
                // The scene can be disposed between queuing and running; in that case the search
                // fails without calling FindPath.
                if (sc.disposed)
                {
                    error = true;
                    isDone = true;
                    return;
                }
                fixed (byte* buff = new byte[1024])
                {
                    UnsafeByteWriter writer = new UnsafeByteWriter(buff, 1024);
                    if (_excludes != null)
                    {
                        int count = _excludes.Count;
                        int n = 0;
                        for (int i = 0; i < count; i++)
                        {
                            if (_excludes[i].navScene == sc)
                            {
                                var t = _excludes[i].triangles;
                                if (t != null && t.Length > 0)
                                {
                                    var tcount = t.Length;
                                    n += tcount;
                                    // n counts triangle indices before they are written, so a
                                    // switcher that would take the total past 256 is skipped and
                                    // the loop ends. With 200 and then 100 indices, only the first
                                    // 200 are written.
                                    if (n > 256) break;//storage overflow
                                    fixed (int* p = t)
                                    {
                                        writer.WriteInts(p, tcount);
                                    }
                                }
                            }
                        }
                    }
                    
                    try
                    {
                        PathFindContext ctx = new PathFindContext()
                        {
                            source = _start,
                            destiny = _destiny,
                            radius = _radius,
                            loopAdd =  _loopAdd
                        };
                        var r = sc.FindPath(ctx, writer, out var p);
                        // A result with Success but an empty path is still flagged as an error
                        // below.
                        var valid=(r & PathFoundResult.Success)==PathFoundResult.Success;
                        if (valid && p.Length > 0)
                        {
                            path = p;
                        }
                        else
                        {
                            error = true;
                        }
                        // OpenEmpty goes to the normal log and ReachMax to the error log; one
                        // result can carry both.
                        if (!valid)
                        {
                            if ((r & PathFoundResult.OpenEmpty)==PathFoundResult.OpenEmpty)
                            {
                                GlobalLogger.Log(
                                    $"entity[{_id}] error: open list empty {_start.ToStringF()}=>{_destiny.ToString()}");
                            }
                            if ((r & PathFoundResult.ReachMax)==PathFoundResult.ReachMax)
                            {
                                GlobalLogger.Error(
                                    $"entity[{_id}] error: reach max {_start.ToStringF()}=>{_destiny.ToString()}");
                            }
                        }
                    }
                    catch
                    {
                        // error is set before rethrowing, and finally still raises isDone, so
                        // pollers stop waiting even when FindPath throws.
                        error = true;
                        throw;
                    }
                    finally
                    {
                        // Raised last, after path and error are stored, so a reader that sees
                        // isDone true also sees the final result.
                        isDone = true;
                    }
                }
            }

            internal void Log()
            {
                GlobalLogger.Error(
                    $"entity[{_id}] Async PathFinding Error : {_start} => {_destiny}");
            }
        }
    }
}
