/*
 * Keeps the destination markers that route hints read. Lua adds guides through PathGuideManager,
 * each keyed by a guid and tied to one scene or to all scenes, and chooses which one is active.
 * TryFindLocation returns the position from the first active guide that can supply one for the
 * requested GuideType. The list is emptied whenever EntityManager raises ClearCallback.
 */
using game.manager;
using game.mono.range;
using game.mono.mono;
using pure.lua;
using System.Collections.Generic;
using UnityEngine;
using XLua;
using game.scene;
using game.mono.data.npc;

namespace game.ai.machine
{
    /// <summary>
    /// A sceneId of -1 makes a guide valid in every scene; otherwise isSceneValid holds only in
    /// that scene.
    /// </summary>
    public abstract class PathGuide
    {
        public long guid { get; }
        public int sceneId { get; }
        public abstract bool TryGetPosition(GuideType type, out Vector3 position);
        public bool active;
        protected PathGuide(long id, int sc)
        {
            guid = id;
            sceneId = sc;
        }
        protected bool isSceneValid
        {
            get
            {
                return sceneId == -1 || sceneId == SceneManager.currentSceneId;
            }
        }
        public abstract void OnEnterScene();
    }
    [LuaCallCSharp]
    [LuaNameSpace]
    public static class PathGuideManager
    {
        private static List<PathGuide> queue;
        /// <summary>
        /// Removing the handler before adding it keeps the list subscribed to ClearCallback only
        /// once.
        /// </summary>
        static PathGuideManager()
        {
            queue = new List<PathGuide>();
            EntityManager.ClearCallback -= queue.Clear;
            EntityManager.ClearCallback += queue.Clear;
        }
        [LuaNameSpace]
        public static void GotoScene(long guid, int src, int dst)
        {
            add(new PathGuide_GoScene(guid,src,dst));
        }
        [LuaNameSpace]
        public static void GotoEntity(long guid, int src, int npcId)
        {
            add(new PathGuide_GoEntity(guid,src,npcId));
        }
        [LuaNameSpace]
        public static void GotoRegion(long guid, int sc, long regionId)
        {
            add(new PathGuide_GoRegion(guid,sc,regionId));
        }
        [LuaNameSpace]
        public static void GotoGroup(long guid, int sc, string groupId)
        {
            add(new PathGuide_GoGroup(guid, sc, groupId));
        }
        [LuaNameSpace]
        public static void GotoStation(long guid, int sc, int stationId)
        {
            add(new PathGuide_Station(guid,sc,stationId));
        }
        [LuaNameSpace]
        public static void GotoNpcRegion(long guid, int sc, long regionId)
        {
            add(new PathGuide_NpcRegion(guid, sc, regionId));
        }

        /// <summary>
        /// Keeps one guide per guid, with only the newest active. The list is walked backwards so
        /// RemoveAt does not skip entries; same-guid guides are removed and all others are
        /// deactivated. For example, [a1, b active] plus a2 gives [b inactive, a2 active]. Adding
        /// the same instance twice changes nothing.
        /// </summary>
        private static void add(PathGuide g)
        {
            if (queue.Contains(g))
            {
                return;
            }
            int i = queue.Count;
            while (--i >= 0)
            {
                if (queue[i].guid == g.guid)
                {
                    queue.RemoveAt(i);
                }
                else
                {
                    queue[i].active = false;
                }
            }
            queue.Add(g);
            g.active = true;
        }
        [LuaNameSpace]
        public static void SetActive(long guid)
        {
            // Exactly the guides with this guid become active; an unknown guid leaves none active.
            for (int i = 0; i < queue.Count; ++i)
            {
                queue[i].active = queue[i].guid == guid;
            }
        }
        [LuaNameSpace]
        public static void RemoveGuide(long guid)
        {
            // Removing the active guide does not activate another one.
            int i = queue.Count;
            while (--i >= 0)
            {
                if (queue[i].guid == guid)
                {
                    queue.RemoveAt(i);
                }
            }
        }

        public static void Add(PathGuide guide)
        {
            add(guide);
        }
        [BlackList]
        internal static void Clear()
        {
            queue.Clear();
        }
        [BlackList]
        public static bool TryFindLocation(GuideType type, out Vector3 position)
        {
            // List order decides: the first active guide that yields a position for this type
            // wins. If none does, the result is a zero vector and false.
            for (int i = 0; i < queue.Count; ++i)
            {
                var guide = queue[i];
                if (!guide.active)
                {
                    continue;
                }
                if (guide.TryGetPosition(type, out position))
                {
                    return true;
                }
            }
            position = Vector3.zero;
            return false;
        }
    }
}
