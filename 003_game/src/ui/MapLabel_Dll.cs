/*
 * Holds two pieces of map UI. MapLabel_Dll waits until the scene root exists and then shows that
 * root's name sprite on its image. MapManager is a static registry of scene objects that appear on
 * the map. Entities are added and removed through explicit calls, and the whole set is cleared
 * when the entity manager raises its clear callback. Each change is passed to one multicast
 * delegate as the entity plus the Action value cast to int: Add 0, Remove 1, Clear 2. GetEntities
 * filters the set by type and by each entity's own map visibility test.
 */
using System.Collections;
using System.Collections.Generic;
using pure.ui;
using pure.utils.events;
using UnityEngine;
using UnityEngine.EventSystems;
using XLua;

namespace game.ui
{
    [RequireComponent(typeof(IImage))]
    public abstract class MapLabel_Dll : UIBehaviour
    {
        
        protected override void OnEnable()
        {
            base.OnEnable();
            StartCoroutine(Draw());
        }

        IEnumerator Draw()
        {
            // The coroutine polls once per frame until the scene root is set, so the label can be
            // enabled before the scene has loaded.
            while (!manager.SceneCenter.root)
                yield return null;
            var img = GetComponent<pure.ui.IImage>();
            if (img != null)
                img.sprite = manager.SceneCenter.root.nameSprite;
        }
        
    }
    
    
    [pure.lua.LuaNameSpace]
    [LuaCallCSharp]
    public static class MapManager
    {
        public enum Action
        {
            Add,
            Remove,
            Clear,
        }

        [CSharpCallLua]
        public delegate void OnEntityChanged(ai.entity.ISceneObject en, int act);
        
        
        private static OnEntityChanged onListChanged;

        public static readonly HashSet<ai.entity.ISceneObject> entityList;

       

        static MapManager()
        {
            entityList = new HashSet<ai.entity.ISceneObject>();
            // The handler is removed before it is added, so the clear callback always holds this
            // handler exactly once.
            manager.EntityManager.ClearCallback -= clear;
            manager.EntityManager.ClearCallback += clear;
        }
        

        [BlackList]
        public static void Add(ai.entity.ISceneObject entity)
        {
            // A null entity is ignored, and an entity already in the set is not added or announced
            // a second time.
            if(entity==null) return;
            if (!entityList.Contains(entity))
            {
                entityList.Add(entity);
                invoke(entity, (int)Action.Add);
            }
        }

        [BlackList]
        public static void Remove(ai.entity.ISceneObject entity)
        {
            if (entityList.Contains(entity))
            {
                entityList.Remove(entity);
                invoke(entity, (int)Action.Remove);
            }
        }


        [BlackList]
        public static void AddListener(OnEntityChanged action)
        {
            // Removing first stops a delegate from being registered twice when AddListener is
            // called again with it.
            onListChanged -= action;
            onListChanged += action;
        }

        [BlackList]
        public static void RemoveListener(OnEntityChanged action)
        {
            onListChanged -= action;
        }



        private static void clear()
        {
            entityList.Clear();
            // A Clear notification carries a null entity, so listeners must handle a null first
            // argument.
            invoke(null, (int)Action.Clear);
        }

        private static void invoke(ai.entity.ISceneObject en, int add)
        {
            onListChanged?.Invoke(en,add);
        }

        [pure.lua.LuaNameSpace]
        public static long[] GetEntities(int t, int size) => GetEntities((ai.entity.EntityType) t, (MapSize) size);

        public static long[] GetEntities(ai.entity.EntityType t,MapSize size)
        {
            var center = manager.SceneCenter.followTarget;
            // Without a follow target there is no centre to test range against, so the shared
            // empty buffer is returned.
            if (center == null) return pure.database.ZeroBuffer<long>.Buffer;
   
            using (var entityIds = new pure.utils.memory.RecycleListVO<long>())
            {
                foreach (var entity in entityList)
                {
                    if (entity.entityType == t)
                    {
                        var generator = entity.mapGenerator;
                        // Entities without a map generator are never listed, whatever their type.
                        if (generator != null && generator.Visible(entity, size, center.position))
                        {
                            entityIds.list.Add(entity.id);
                        }
                    }
                }
                return entityIds.list.Count>0? entityIds.list.ToArray():pure.database.ZeroBuffer<long>.Buffer;
            }
        }
    }

}
