/*
 * Defines value types that Lua fills in and runs, each applying one server-sent change: finishing
 * an attack, hit feedback, input locks, removal, shader values, skill targeting, speech bubbles,
 * speed, terrain layer and bullet time scale. Most Execute methods look up an entity by id and
 * return early when it isn't found, several first reporting the missing id through BridgeNotify.
 * Several act only when that entity is SceneCenter.followTarget. The speed-modifier component that
 * the speed action attaches is also defined here.
 */
using System;
using System.Collections.Generic;
using game.ai.auxliliary;
using game.ai.entity;
using game.ai.firefx;
using game.ai.machine;
using game.lua;
using game.manager;
using game.mono.data;
using game.mono.data.npc;
using game.physic;
using game.scene;
using game.ui;
using pure;
using pure.assetdb;
using pure.lang;
using pure.lua;
using pure.physic;
using pure.stateMachine;
using pure.stateMachine.core;
using pure.ticker;
using pure.utils;
using pure.utils.color;
using pure.utils.material;
using pure.utils.mathTools;
using pure.utils.timeScale;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace game.ai.client
{
    [pure.lua.LuaNameSpace]
    [XLua.LuaCallCSharp]
    [XLua.GCOptimize]
    public struct Action_FireDone
    {
        public long id;
        public long uuid;
        public long frame;
        public double time;
        public int ret;

        public void Execute()
        {
            var model = EntityManager.Find<IModelEntity>(id);
            if (model == null)
            {
                BridgeNotify.ReportMissingEntity(id);
                return;
            }

            // Drops the attack record keyed by uuid from the entity's attack collection.
            model.attackCollection.Remove(uuid);
        }
    }

    [pure.lua.LuaNameSpace]
    [XLua.LuaCallCSharp]
    [XLua.GCOptimize]
    public struct Action_HitColor
    {
        public long id;
        public uint color;

        public void Execute()
        {
            var model = EntityManager.Find<IModelEntity>(id);
            if (model == null)
            {
                BridgeNotify.ReportMissingEntity(id);
                return;
            }

            // Attaches a hit-color component obtained from Aux_HitColor.Get to the found entity.
            model.Attach(Aux_HitColor.Get());
        }
    }

    [pure.lua.LuaNameSpace]
    [XLua.LuaCallCSharp]
    [XLua.GCOptimize]
    public struct Action_HitInfo
    {
        public int frame;
        public double time;
        public long sideA;
        public int valueA;
        public long sideB;
        public int valueB;

        /// <summary>
        /// Reacts only to hits on the followed entity by someone else. When the hitter is a player
        /// and fight-back is enabled, the hitter becomes the host focus unless that focus is
        /// already a player. Example: a player hits the followed entity while it focuses a monster,
        /// so the focus switches to that player; a second player's hit then leaves the first one
        /// focused.
        /// </summary>
        public void Execute()
        {
            var self = SceneCenter.followTarget as IModelEntity;
            if (self == null)
            {
                return;
            }

            if (sideA == sideB)
            {
                return;
            }

            if (sideB != self.id)
            {
                return;
            }

            // The hit frame is recorded before any hitter check, so it updates even when the
            // hitter can't be found.
            self.hitCollection.hitFrame = self.time.frame;

            var hitter = EntityManager.Find<IModelEntity>(sideA);
            if (hitter == null)
            {
                return;
            }

            if (hitter.entityType != EntityType.Player)
            {
                return;
            }

            if (!BrigeAutoFight.GetFightBack())
            {
                return;
            }

            var hitTarget = self.targets.Get(TargetType.HostFocus);
            if (hitTarget != null)
            {
                if (hitTarget.entityType == EntityType.Player)
                {
                    return;
                }
            }

            self.targets.Set(TargetType.HostFocus, hitter);
        }
    }

    [pure.lua.LuaNameSpace]
    [XLua.LuaCallCSharp]
    [XLua.GCOptimize]
    public struct Action_IOLock
    {
        public long id;
        public int status;
        public long frame;

        public void Execute()
        {
            var model = EntityManager.Find<IModelEntity>(id);
            if (model == null)
            {
                return;
            }

            if (model != SceneCenter.followTarget)
            {
                return;
            }

            // status is read as an OperateAuthority; Server stores the frame as the lock frame,
            // and any other value stores it as the unlock frame.
            var mode = (OperateAuthority) status;
            model.operation.mode = mode;
            if (mode == OperateAuthority.Server)
            {
                model.operation.lockFrame = frame;
            }
            else
            {
                model.operation.unlockFrame = frame;
            }

            // The state-machine flag mirrors the new authority and is true only while the server
            // holds it.
            model.runtimeController.GetParam()
                .SetBool(AIMachineParameter.IS_LOCK_BY_SKILL, model.operation.mode == OperateAuthority.Server);
        }
    }

    [pure.lua.LuaNameSpace]
    [XLua.LuaCallCSharp]
    [XLua.GCOptimize]
    public struct Action_PhysicMode
    {
        public long id;
        public int mode;

        public void Execute()
        {
        }
    }

    [pure.lua.LuaNameSpace]
    [XLua.LuaCallCSharp]
    [XLua.GCOptimize]
    public struct Action_RemoveEntity
    {
        public long id;
        public long frame;
        public Vector3 position;

        public void Execute()
        {
            var entity = EntityManager.Find<IEntity>(id);
            if (entity == null)
            {
                return;
            }

            // Static entities stay in place; other entities are only marked, and the actual
            // disposal happens later.
            if (entity is StaticEntityBase)
            {
                return;
            }

            entity.MarkWillDispose();
        }
    }

    [pure.lua.LuaNameSpace]
    [XLua.LuaCallCSharp]
    [XLua.GCOptimize]
    public struct Action_ShaderSlot
    {
        public long id;
        public double time;
        public int body;

        public int type;
        public int property;
        public long frame;
        public float value;

        public void Execute()
        {
            var model = EntityManager.Find<IModelEntity>(id);
            if (model == null)
            {
                BridgeNotify.ReportMissingEntity(id);
                return;
            }

            // The visibility key bypasses the shader: values above 0.1 show the model, so 0.05
            // hides it and 1 shows it.
            if (property == ShaderProperty.KEY_VISIBLE)
            {
                model.visible = value > 0.1;
                return;
            }

            var pid = ShaderProperty.HashToProperty(property);
            // A hash with no known property maps to -1 and is ignored.
            if (pid == -1)
            {
                return;
            }

            // Other keys go through a float shader job on the model, using the resolved property
            // id.
            var job = new SetShaderPropertyFloatJob();
            job.Call(model, pid, value);
        }
    }

    [pure.lua.LuaNameSpace]
    [XLua.LuaCallCSharp]
    [XLua.GCOptimize]
    public struct Action_SkillLocate
    {
        public long id;
        public long skillId;
        public int slot;
        public HashCode prefab;
        public Vector2 range;

        [XLua.BlackList]
        public bool Equals(Action_SkillLocate other)
        {
            // Two locate actions are equal when id, skill, slot, prefab and range all match;
            // GetHashCode folds the same fields.
            return id == other.id && skillId == other.skillId && slot == other.slot && prefab.Equals(other.prefab) &&
                   range.Equals(other.range);
        }

        [XLua.BlackList]
        public override bool Equals(object obj)
        {
            return obj is Action_SkillLocate skillLocate && Equals(skillLocate);
        }

        [XLua.BlackList]
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = skillId.GetHashCode();
                hashCode = (hashCode * 397) ^ id.GetHashCode();
                hashCode = (hashCode * 397) ^ slot;
                hashCode = (hashCode * 397) ^ prefab.GetHashCode();
                hashCode = (hashCode * 397) ^ range.GetHashCode();
                return hashCode;
            }
        }

        [XLua.BlackList]
        public static implicit operator bool(Action_SkillLocate info)
        {
            // A locate action counts as set only with a nonzero skill id and a non-empty prefab.
            return info.skillId != 0 && !info.prefab.Empty();
        }

        [XLua.BlackList]
        public static bool operator ==(Action_SkillLocate a, Action_SkillLocate b)
        {
            return a.id == b.id && a.skillId == b.skillId && a.slot == b.slot && a.prefab == b.prefab &&
                   a.range == b.range;
        }

        [XLua.BlackList]
        public static bool operator !=(Action_SkillLocate a, Action_SkillLocate b)
        {
            return !(a == b);
        }

        [XLua.BlackList]
        public void Clear()
        {
            // Clear resets everything except id, so a cleared value tests false while still naming
            // its entity.
            prefab = default;
            skillId = 0;
            slot = 0;
            range = Vector2.zero;
        }

        public void Execute(XLua.LuaFunction cb)
        {
            if (!EntityManager.TryFind(id, out IModelEntity model))
            {
                return;
            }

            if (model != SceneCenter.followTarget)
            {
                return;
            }

            if (prefab.Empty())
            {
                return;
            }

            // Hands this action and the Lua callback to the attack collection, only for the
            // followed entity and only when a prefab is given.
            model.attackCollection.SetLocateAction(this, cb);
        }
    }

    [pure.lua.LuaNameSpace]
    [XLua.LuaCallCSharp]
    [XLua.GCOptimize]
    public struct Action_SpeakBubble
    {
        public long id;
        public int color;
        public int word;
        public int font;
        public HashCode prefab;
        public double duetime;

        public void Execute()
        {
            var model = EntityManager.Find<IModelEntity>(id);
            if (model == null)
            {
                BridgeNotify.ReportMissingEntity(id);
                return;
            }

            var cur = model.time.time;
            // Bubbles already past their due time are dropped, and so are ones whose prefab path
            // or localized word resolves to empty.
            if (cur >= duetime)
            {
                return;
            }

            var path = AssetUtils.GUIDToPath<GameObject>(prefab);
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            var content = XLang.GetWord(word);
            if (string.IsNullOrEmpty(content))
            {
                return;
            }

            // The bubble lasts only for the remaining time: due at 15 with the entity clock at 12
            // gives a duration of 3.
            var bubble = new SpeakBubble()
            {
                content = content,
                prefab = path,
                fontSize = font,
                color = ColorUtils.IntToColor(color),
                duration = (float) (duetime - cur)
            };
            model.Attach(bubble);
        }
    }

    public class Aux_ServerSpeedMulti : DataAuxilary, ISpeedModifier
    {
        public float speed;

        void ISpeedModifier.Modify(IModelEntity self, ref float value)
        {
            // Scales the speed passed in: with speed 1.5 a base of 4 becomes 6.
            value *= this.speed;
        }
    }

    [pure.lua.LuaNameSpace]
    [XLua.LuaCallCSharp]
    [XLua.GCOptimize]
    public struct Action_SpeedMulti
    {
        public long id;
        public float multi;

        public void Execute()
        {
            var model = EntityManager.Find<IModelEntity>(id);
            if (model == null)
            {
                BridgeNotify.ReportMissingEntity(id);
                return;
            }

            if (model != SceneCenter.followTarget)
            {
                return;
            }

            // One multiplier component per entity is reused, so each call replaces the previous
            // factor instead of stacking with it; a factor of 1 leaves speed unchanged.
            var com = model.GetAttach<Aux_ServerSpeedMulti>();
            if (com == null)
            {
                com = new Aux_ServerSpeedMulti();
                model.Attach(com);
            }

            com.speed = multi;
        }
    }

    [pure.lua.LuaNameSpace]
    [XLua.LuaCallCSharp]
    [XLua.GCOptimize]
    public struct Action_TerrainLayer
    {
        public long id;
        public long layer;

        public void Execute()
        {
            var model = EntityManager.Find<IModelEntity>(id);
            if (model == null)
            {
                BridgeNotify.ReportMissingEntity(id);
                return;
            }

            // The host keeps its own terrain layer; only other entities take the server value.
            if (model.isHost)
            {
                return;
            }

            model.terrain = (TerrainLayer) layer;
        }
    }

    [pure.lua.LuaNameSpace]
    [XLua.LuaCallCSharp]
    [XLua.GCOptimize]
    public struct Action_TimeScale
    {
        public long id;
        public long frame;
        public double time;
        public int type;
        public float c0;
        public float c1;

        public void Execute()
        {
            // When no client bullet is found for this id, the call is ignored.
            var bullet = EntityManager.Find<ClientBullet>(id);
            if (null == bullet)
            {
                return;
            }

            bullet.timeScale = new TimeScale(c0, c1);
            bullet.timeScaleType = (TimeScaleType) type;
        }
    }
}
