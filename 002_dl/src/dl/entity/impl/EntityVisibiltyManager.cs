/*
 * Hides or shows entity models according to display flags set from Lua. Start hooks Update onto
 * EntityManager.onLateUpdate. At most once every 0.25 seconds of real time, Update sorts all model
 * entities into player, pet and monster sets and applies render masks. When HideModel is set,
 * players get per-bone masks for the names in s_hide_bones. Pets other than the ids in s_my_pets
 * follow HideModel, and monsters follow HideMonster, both as whole-entity masks.
 */
using game.ai.entity;
using game.manager;
using pure.utils.memory;
using System;
using System.Collections.Generic;
using UnityEngine;
using XLua;

namespace dl.entity.impl
{
    [LuaCallCSharp]
    [pure.lua.LuaNameSpace]
    public static class EntityVisibiltyManager
    {
        [System.Flags]
        enum display_setting
        {
            HideModel = 1,
            HideMonster = 2,
        }

        static display_setting s_setting;

        [pure.lua.LuaNameSpace]
        public static void SetDisplaySetting(int v)
        {
            // The int is cast directly to the flags: 3 sets both HideModel and HideMonster, and 0
            // shows everything.
            s_setting = (display_setting)v;
        }

        static string[] s_hide_bones;

        [pure.lua.LuaNameSpace]
        public static void SetHideBones(string[] bones)
        {
            s_hide_bones = bones;
        }

        static void hide_entity(IModelEntity entity, bool hide)
        {
            // Without bone names, player masks are left as they are, even when HideModel changes.
            if (s_hide_bones == null || s_hide_bones.Length == 0)
                return;

            foreach (var b in s_hide_bones)
            {
                // Passing hide as false writes RenderMask.None, so clearing the flag unmasks the
                // listed bones.
                entity.shaderCollection.SetMask(RoleBone.Hash(b), hide? RenderMask.Masked : RenderMask.None);
            }
        }

        /// <summary>
        /// These sets are reused across updates and cleared at the start of each pass.
        /// </summary>
        static HashSet<IModelEntity> s_players = new(), s_pets = new(), s_monsters = new();
        static void handler_player_visibility(HashSet<IModelEntity> list)
        {
            foreach (var entity in list)
            {
                hide_entity(entity, (s_setting & display_setting.HideModel) != 0);
            }
        }

        /// <summary>
        /// Ids of pets whose current mask is kept regardless of the settings.
        /// </summary>
        static HashSet<long> s_my_pets = new();

        [XLua.BlackList]
        public static readonly RenderCollection defaultRc = new();

        static void handle_pet_visibily(HashSet<IModelEntity> list)
        {
            foreach (var entity in list)
            {
                if (s_my_pets.Contains(entity.id))
                    continue;

                if ((s_setting & display_setting.HideModel) != 0)
                    entity.shaderCollection.mask = RenderMask.Masked;
                else
                    entity.shaderCollection.mask = RenderMask.None;
            }
        }

        static void handle_monster_visibily(HashSet<IModelEntity> list)
        {
            foreach (var entity in list)
            {
                if ((s_setting & display_setting.HideMonster) != 0)
                    entity.shaderCollection.mask = RenderMask.Masked;
                else
                    entity.shaderCollection.mask = RenderMask.None;
            }
        }
        static float s_nextUpdateTime = 0;
        const float UPDATE_INTERVAL = 0.25f;

        static void Update()
        {
            // This is real time since startup, so the 0.25 second interval does not depend on
            // Time.timeScale.
            float now = Time.realtimeSinceStartup;
            if (now < s_nextUpdateTime)
                return;
            s_nextUpdateTime = now + UPDATE_INTERVAL;

            s_players.Clear();
            s_pets.Clear();
            s_monsters.Clear();            

            //分类统计
            foreach (var entity in EntityManager.everyOne)
            {
                if (entity is not IModelEntity model)
                    continue;

                // The checks are independent, so an entity with several matching flags lands in
                // more than one set.
                if (model.entityType.HasFlag(EntityType.Player))
                {
                    s_players.Add(model);
                }
                if (model.entityType.HasFlag(EntityType.Npc) && model.npcType.HasFlag(NpcType.Pet))
                {
                    s_pets.Add(model);
                }
                if (model.entityType.HasFlag(EntityType.Npc) && model.npcType.HasFlag(NpcType.Npc))
                {
                    s_monsters.Add(model);
                }
            }

            handler_player_visibility(s_players);
            handle_pet_visibily(s_pets);
            handle_monster_visibily(s_monsters);
        }

        [pure.lua.LuaNameSpace]
        public static void Start()
        {
            s_nextUpdateTime = 0;
            // Removing before adding keeps repeated Start calls from subscribing Update twice, and
            // resetting the time makes the next late update run a full pass.
            EntityManager.onLateUpdate -= Update;
            EntityManager.onLateUpdate += Update;
        }

        [pure.lua.LuaNameSpace]
        public static void AddPet(long id)
        {
            s_my_pets.Add(id);
        }

        [pure.lua.LuaNameSpace]
        public static void RemovePet(long id)
        {
            s_my_pets.Remove(id);  
        }

        [BlackList]
        public static void SetMyPetList(long[] ids)
        {
            // Adds ids without clearing the existing set, so ids already present stay.
            foreach (var id in ids)
            {
                s_my_pets.Add(id);
            }
        }
        
    }
}
