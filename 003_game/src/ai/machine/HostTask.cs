/*
 * Defines the walking requests that Lua queues and the host actions carry out. HostTaskManager
 * holds one shared FIFO queue. Its Goto methods build a task, attach the Lua callback, enqueue it
 * and call StartManual on the followed entity's operation. The host actions Peek the head, Start
 * it and end it with Accomplish or Abort, which report true or false to the callback. Remove and
 * ClearTask drop tasks by aborting them, and LockNpc and LockNpcInstance set a focus target
 * without queuing anything.
 */
using game.ai.entity;
using game.lua;
using game.manager;
using game.mono;
using game.mono.data.npc;
using game.mono.mono;
using game.physic;
using game.scene;
using pure.database.tree;
using pure.lua;
using pure.physic;
using pure.stateMachine;
using System;
using System.Collections.Generic;
using UnityEngine;
using XLua;
namespace game.ai.machine
{
    /// <summary>
    /// Base of every queued request. Start sets Suspend, and Accomplish and Abort do nothing once
    /// either end state is set, so the callback does not fire again unless Start resets the status.
    /// </summary>
    public abstract class HostTask
    {
        public NavCppPath[] paths;
        private CompStatus _status;
        private Action<bool> _callback;
        public abstract HostTaskType type
        {
            get;
        }
        /// <summary>
        /// Virtual so that HostTask_GoScene can tie completion to the current scene instead of the
        /// stored status.
        /// </summary>
        public virtual bool done
        {
            get
            {
                return this._status == CompStatus.COMPLETE;
            }
        }
        public CompStatus GetStatus()
        {
            return this._status;
        }
        public HostTask Callback(Action<bool> cb)
        {
            this._callback = cb;
            return this;
        }
        /// <summary>
        /// A null Lua function leaves any earlier callback in place. The Action overload overwrites
        /// it even with null. Both return the task for chaining.
        /// </summary>
        public HostTask Callback(LuaFunction cb)
        {
            if (cb != null)
            {
                this._callback = cb.Cast<Action<bool>>();
            }
            return this;
        }
        public void Accomplish()
        {
            if (this._status == CompStatus.COMPLETE || this._status == CompStatus.FAILURE)
            {
                return;
            }
            this._status = CompStatus.COMPLETE;
            Action<bool> callback = this._callback;
            if (callback == null)
            {
                return;
            }
            callback(true);
        }
        public void Abort()
        {
            if (this._status == CompStatus.COMPLETE || this._status == CompStatus.FAILURE)
            {
                return;
            }
            this._status = CompStatus.FAILURE;
            if (this._callback == null)
            {
                return;
            }
            this._callback(false);
        }
        /// <summary>
        /// Sets Suspend unconditionally; the host actions call it only after checking that the task
        /// has not already finished or been aborted.
        /// </summary>
        public void Start()
        {
            this._status = CompStatus.RUNING;
        }
    }
    public class HostTask_GoEntity : HostTask
    {
        /// <summary>
        /// Chooses how entityId is resolved. Instance is the default because it is the first
        /// member.
        /// </summary>
        public enum IDType
        {
            Instance,
            TypeNpc
        }
        public IDType idType;
        public long entityId;
        public Vector3 position;
        /// <summary>
        /// TypeNpc narrows entityId to int and finds an NPC by type id; any other value looks up an
        /// entity instance by id. Returns false when nothing is found.
        /// </summary>
        public bool TryGetTarget(out IModelEntity entity)
        {
            if (this.idType != IDType.TypeNpc)
            {
                return EntityManager.TryFind(this.entityId, out entity);
            }
            return EntityManager.TryFindNpcByTypeId((int)this.entityId, out entity);
        }
        public override HostTaskType type
        {
            get
            {
                return HostTaskType.GotoEntity;
            }
        }
    }

    public class HostTask_GoPosition : HostTask
    {
        public Vector3 position;
        public override HostTaskType type
        {
            get
            {
                return HostTaskType.GotoLocation;
            }
        }
    }

    public class HostTask_GoRegion : HostTask
    {
        public long regionId;
        public override HostTaskType type
        {
            get
            {
                return HostTaskType.GotoRegion;
            }
        }
        /// <summary>
        /// Resolves the region on every call and returns its centre. Gives false and a zero vector
        /// when the region id is unknown.
        /// </summary>
        public bool GetPosition(out Vector3 v)
        {
            v = Vector3.zero;
            if (!Region_Dll.TryGetRegionOut(this.regionId, out var region))
            {
                return false;
            }
            v = region.GetCenter();
            return true;
        }
    }
    /// <summary>
    /// path lists the scene ids to pass through, and dst is the scene where the task counts as
    /// arrived.
    /// </summary>
    public class HostTask_GoScene : HostTask
    {
        public int dst { get; }
        public int[] path { get; }
        public override HostTaskType type
        {
            get
            {
                return HostTaskType.GotoScene;
            }
        }
        public HostTask_GoScene(int d, int[] ps)
        {
            dst = d;
            path = ps;
        }
        /// <summary>
        /// Index of the current scene in path, with the first match winning, or -1 when the current
        /// scene is not on the path.
        /// </summary>
        private int get_index()
        {
            for (int i = 0; i < this.path.Length; i++)
            {
                if (SceneManager.currentSceneId == this.path[i])
                {
                    return i;
                }
            }
            return -1;
        }
        public int next
        {
            get
            {
                // Example with path {3,7,9}: in scene 7 next is 9, and in scene 9 it is -1 because
                // the path ends. In scene 5, which is off the path, get_index gives -1 and next is
                // 3, the first entry.
                int nextIndex = this.get_index() + 1;
                if (nextIndex < 0 || nextIndex >= this.path.Length)
                {
                    return -1;
                }
                return this.path[nextIndex];
            }
        }
        public bool Arrived()
        {
            return SceneManager.currentSceneId == dst;
        }
        public override bool done
        {
            get
            {
                return SceneManager.currentSceneId == dst;
            }
        }
    }
    /// <summary>
    /// The one queue shared by the Lua-facing Goto methods that fill it and the host actions that
    /// consume only its head. Members marked BlackList are kept out of the Lua bindings.
    /// </summary>
    [LuaCallCSharp]
    [LuaNameSpace]
    public static class HostTaskManager
    {
        private static Queue<HostTask> queue = new Queue<HostTask>();
        public static Queue<HostTask> GetQueue()
        {
            return HostTaskManager.queue;
        }
        [LuaNameSpace]
        public static void ClearTask()
        {
            // Each pending task is aborted, so every queued callback receives false.
            while (HostTaskManager.queue.Count > 0)
            {
                HostTask hostTask = HostTaskManager.queue.Dequeue();
                hostTask.Abort();
            }
            HostTaskManager.queue.Clear();
        }
        /// <summary>
        /// Every Goto method ends here after queuing. Nothing happens when the followed target is
        /// not an IModelEntity.
        /// </summary>
        private static void make_manual_opt()
        {
            var en = SceneCenter.followTarget as IModelEntity;
            if (en == null)
            {
                return;
            }
            en.operation.StartManual();
        }
        [LuaNameSpace]
        public static void MarkManual()
        {
            make_manual_opt();
        }
        [LuaNameSpace]
        public static void GotoScene(int sceneId, int[] path, LuaFunction cb = null)
        {
            var task = new HostTask_GoScene(sceneId, path);
            task.Callback(cb);
            queue.Enqueue(task);
            make_manual_opt();
        }
        [LuaNameSpace]
        public static void GotoRegion(long regionId, LuaFunction cb = null)
        {
            var task = new HostTask_GoRegion
            {
                regionId = regionId
            };
            task.Callback(cb);
            queue.Enqueue(task);
            make_manual_opt();
        }
        [LuaNameSpace]
        public static void GotoRandomRegion(long regionId, LuaFunction cb = null)
        {
            // The random point is drawn once, when the task is queued, and from then on it is an
            // ordinary position task. An unknown region reports false at once and queues nothing.
            if (!Region_Dll.TryGetRegionOut(regionId, out var region))
            {
                cb?.Action(false);
                return;
            }
            var v = region.area.GetRandomPosition();
            var task = new HostTask_GoPosition()
            {
                position = v
            };
            task.Callback(cb);
            queue.Enqueue(task);
            make_manual_opt();
        }
        private static void abort(LuaFunction cb)
        {
            if (cb == null)
            {
                return;
            }
            cb.Action(false);
        }
        [LuaNameSpace]
        public static void GotoStation(int stationId, LuaFunction cb = null)
        {
            // A missing station, or one without an entity, reports false straight away. Otherwise
            // the station's entity is queued by instance id, the default idType.
            var station = StationManager.GetStation(stationId);
            if (station == null)
            {
                abort(cb);
                return;
            }
            var en = station.entity;
            if (en == null)
            {
                abort(cb);
                return;
            }
            var task = new HostTask_GoEntity()
            {
                entityId = en.id
            };
            task.Callback(cb);
            queue.Enqueue(task);
            make_manual_opt();
        }
        [LuaNameSpace]
        public static void GotoEntity(int typeNpcId, LuaFunction cb = null)
        {
            var task = new HostTask_GoEntity()
            {
                entityId = typeNpcId,
                idType = HostTask_GoEntity.IDType.TypeNpc,
            };
            task.Callback(cb);
            queue.Enqueue(task);
            make_manual_opt();
        }
        [LuaNameSpace]
        public static void GotoEntityInstance(long entityId, LuaFunction cb = null)
        {
            var task = new HostTask_GoEntity()
            {
                idType = HostTask_GoEntity.IDType.Instance,
                entityId = entityId,
            };
            task.Callback(cb);
            queue.Enqueue(task);
            make_manual_opt();
        }
        [LuaNameSpace]
        public static void GotoAnyMonster(LuaFunction cb = null)
        {
            // Without a followed entity, nothing is queued and no callback is made.
            var en = SceneCenter.followTarget as IModelEntity;
            if (en == null)
            {
                return;
            }
            IModelEntity target = null;
            float dis = float.MaxValue;
            // Picks the nearest live NPC whose relation to the followed entity is Enemy. The first
            // candidate is always taken, and a later one replaces it only when strictly closer.
            foreach (var m in EntityManager.everyOne)
            {
                var p = m as IModelEntity;
                if (p == null || p.willDispose || p.isDisposed || (p.entityType & EntityType.Npc) == 0)
                {
                    continue;
                }
                if (en.GetRelationTo(p) != Relation.Enemy)
                {
                    continue;
                }
                var v = en.DistanceTo(p);
                if (target == null || v < dis)
                {
                    target = p;
                    dis = v;
                }
            }
            // When no enemy is found, no task is queued and the callback is invoked with no
            // arguments.
            if (target == null)
            {
                cb?.Action();
                return;
            }
            var task = new HostTask_GoEntity()
            {
                idType = HostTask_GoEntity.IDType.Instance,
                entityId = target.id,
            };
            task.Callback(cb);
            queue.Enqueue(task);
            make_manual_opt();
        }
        [LuaNameSpace]
        public static void GotoNpcRegion(int regionGuid, LuaFunction cb = null)
        {
            if (!NpcRegion_Dll.TryGetRegionOut(regionGuid, out var region))
            {
                abort(cb);
                return;
            }
            var task = new HostTask_GoPosition()
            {
                position = region.transform.position,
            };
            task.Callback(cb);
            queue.Enqueue(task);
            make_manual_opt();
        }
        [LuaNameSpace]
        public static void GotoGroup(string group, LuaFunction cb = null)
        {
            if (!NpcGroup_Dll.TryGet(group, out var g))
            {
                abort(cb);
                return;
            }
            var task = new HostTask_GoPosition()
            {
                position = g.location,
            };
            task.Callback(cb);
            queue.Enqueue(task);
            make_manual_opt();
        }
        [LuaNameSpace]
        public static void GotoPosition(Vector3 v, LuaFunction cb = null)
        {
            var task = new HostTask_GoPosition()
            {
                position = v,
            };
            task.Callback(cb);
            queue.Enqueue(task);
            make_manual_opt();
        }
        [BlackList]
        public static HostTask Peek()
        {
            if (queue.Count <= 0)
            {
                return null;
            }
            return queue.Peek();
        }
        /// <summary>
        /// Looks only at the head, so a head of another type gives null even when a matching task
        /// sits further back.
        /// </summary>
        [BlackList]
        public static T Peek<T>() where T : HostTask
        {
            var v = Peek();
            return v as T;
        }
        /// <summary>
        /// Unlike Remove, taking a task this way neither aborts it nor fires its callback.
        /// </summary>
        [BlackList]
        public static HostTask Dequeue()
        {
            if (queue.Count <= 0)
            {
                return null;
            }
            return queue.Dequeue();
        }
        /// <summary>
        /// Dequeues and aborts everything up to and including task; for example, with [A, B, C],
        /// Remove(B) aborts A and B and leaves C. A task already accomplished keeps that status
        /// because Abort ignores end states. A task not in the queue changes nothing.
        /// </summary>
        [BlackList]
        public static void Remove(HostTask task)
        {
            if (!queue.Contains(task))
            {
                return;
            }
            while (queue.Count > 0)
            {
                var it = queue.Dequeue();
                it.Abort();
                if (it == task)
                {
                    break;
                }
            }
        }
        [BlackList]
        public static bool IsEmpty()
        {
            return queue.Count == 0;
        }
        /// <summary>
        /// Sets the followed entity's HostFocus target to the NPC found by type id. Returns false
        /// when there is no followed entity or no such NPC.
        /// </summary>
        [LuaNameSpace]
        public static bool LockNpc(int npc)
        {
            var en = SceneCenter.followTarget as IModelEntity;
            if (en == null)
            {
                return false;
            }
            if (!EntityManager.TryFindNpcByTypeId(npc, out var result))
            {
                return false;
            }
            en.targets.Set(TargetType.HostFocus, result);
            return true;
        }
        /// <summary>
        /// Same as LockNpc, but finds the entity by instance id.
        /// </summary>
        [LuaNameSpace]
        public static bool LockNpcInstance(long npc)
        {
            var en = SceneCenter.followTarget as IModelEntity;
            if (en == null)
            {
                return false;
            }
            if (!EntityManager.TryFind(npc, out var result))
            {
                return false;
            }
            en.targets.Set(TargetType.HostFocus, result);
            return true;
        }
    }
}
