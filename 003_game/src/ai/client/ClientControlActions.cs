/*
 * Lua-callable action structs that apply server-sent control messages to client-side entities:
 * each carries plain fields filled from Lua and one Execute that looks up its target in
 * EntityManager by id and then changes it. When the entity is gone, most actions return quietly or
 * report through BridgeNotify, so a message for a despawned entity has no effect. Auto mode and
 * buff control act only on SceneCenter.followTarget. Bullet lighting and buff control work by
 * attaching small helper objects (a render modifier, an Aux_ServerBuffControl) that the entity
 * consults later, rather than changing its state directly.
 */
namespace game.ai.client
{
    using UnityEngine;

    using game.ai.entity;
    using game.lua;
    using game.manager;

    using game.mono.data;
    using game.mono.fx;
    using pure.lua;
    using pure.scene.asset;
    using pure.utils.debug;
    using pure.utils.fileTools;
    using pure.utils.mathTools;
    using XLua;
    #region 设置动作模式

    /// <summary>
    /// Sets the automatic-operation mode only for the entity the camera follows; any other id,
    /// found or not, is ignored without a log, and mode is cast straight to AIAutoMode.
    /// </summary>
    [LuaCallCSharp, GCOptimize, LuaNameSpace]
    public struct Action_AutoMode
    {
        public long id;
        public int mode;
        public void Execute()
        {
            var entity = EntityManager.Find<IModelEntity>(id);
            if (entity == null)
            {
                return;
            }

            if (!ReferenceEquals(entity, SceneCenter.followTarget))
            {
                return;
            }

            entity.operation.autoMode = (AIAutoMode)mode;
        }
    }

    [LuaCallCSharp, GCOptimize, LuaNameSpace]
    public struct Action_AIMode
    {
        public long id;
        public long frame;
        public double time;
        public int mode;
        public void Execute()
        {
            var entity = EntityManager.Find<IModelEntity>(id);
            if (entity == null)
            {
                GlobalLogger.Warn($"Entity {id} lost");
                return;
            }
            // Unlike Action_AutoMode, this applies to any entity that is found, not only the
            // follow target; mode is cast to ActionMode without a range check.
            entity.mode = (ActionMode)mode;
        }
    }

    [LuaCallCSharp, GCOptimize, LuaNameSpace]
    public struct Action_Animation
    {
        public long id;

        public double time;

        public int type;

        public int mode;

        public int name;

        public long frame;

        public float value;

        public void Execute()
        {
            var entity = EntityManager.Find<IModelEntity>(id);
            if (entity == null)
            {
                BridgeNotify.ReportMissingEntity(id);
                return;
            }

            // Speed changes skip the authority checks below and always go through
            // AnimatorSpeedJob.
            if (name == pure.utils.animation.AnimatorType.AnimSpeed)
            {
                new AnimatorSpeedJob().Call(entity, value);
                return;
            }
            // A parameter is applied when mode equals KForce exactly (1), when the server holds
            // authority over the entity, or when frame matches the entity's unlockFrame; mode 1 on
            // a locally controlled entity still applies, while mode 0 with a stale frame does not.
            bool apply = mode == (int)UpdateMode.KForce;
            apply = apply || entity.operation.GetAuthority() == OperateAuthority.Server || entity.operation.unlockFrame == frame;
            // Weapon, mount and attack mode parameters are always applied, whatever the authority.
            if (name == pure.utils.animation.AnimatorType.WeaponMode
                || name == pure.utils.animation.AnimatorType.MountMode
                || name == pure.utils.animation.AnimatorType.AttackMode)
            {
                apply = true;
            }
            if (!apply)
            {
                return;
            }
            // type carries a Unity AnimatorControllerParameterType value, so every parameter kind
            // is set through the one float value field.
            var apt = (UnityEngine.AnimatorControllerParameterType)type;

            new AnimatorSetJob().Call(entity, name, apt, value);
        }

        private enum UpdateMode
        {
            KForce = (1 << 0),
        }
    }

    #endregion

    #region 骨骼显隐
    [LuaCallCSharp, GCOptimize, LuaNameSpace]
    public struct Action_BoneVisible
    {
        public long id;
        public int bone;
        public int visible;

        public void Execute()
        {
            var entity = EntityManager.Find<IModelEntity>(id);
            if (entity == null)
            {
                BridgeNotify.ReportMissingEntity(id);
                return;
            }

            // visible works as a flag: only 1 shows the bone, and any other value hides it.
            entity.shaderCollection.SetVisible(bone, visible == 1);
        }
    }
    #endregion

    #region 光子桩
    [LuaCallCSharp, GCOptimize, LuaNameSpace]
    public struct Action_BulletLighten
    {
        public long id;
        public long frame;
        public double time;
        public long owner;
        public bool bind;
        public long sideA;
        public int boneA;
        public long sideB;
        public int boneB;

        #region CB 
        /// <summary>
        /// Render modifier stored on the bullet; each call pins the bullet to bone A and sets the
        /// Lighten_Dll end point to bone B, so the link follows both entities as they move.
        /// </summary>
        class bullet_light_link : ai.firefx.IBulletRenderModifier
        {
            /// <summary>
            /// vo is a copy of the action struct taken when the link is made, so later messages do
            /// not change it.
            /// </summary>
            internal Action_BulletLighten vo;
            internal IModelEntity a, b;
            public void Modify(ai.firefx.IBullet bullet, GameObject go)
            {
                var point = a.boneCollection.GetSlot(vo.boneA);
                bullet.MoveTo(point.position);
                var fx = go.GetComponentInChildren<Lighten_Dll>();
                // A bullet prefab without a Lighten_Dll effect is still moved to bone A; only the
                // end point is skipped.
                if (!fx)
                {
                    return;
                }

                var other = b.boneCollection.GetSlot(vo.boneB);

                fx.endPos = other.position;
            }
        }
        #endregion

        public void Execute()
        {
            var bullet = EntityManager.Find<ClientBullet>(id);
            if (ReferenceEquals(bullet, null))
            {
                return;
            }

            // sideA 0 acts as an unlink and clears every modifier on the bullet, including ones
            // not added here.
            if(sideA == 0)
            {
                bullet.modifiers.Clear();
                return;
            }

            var a = EntityManager.Find<IModelEntity>(sideA);
            var b = EntityManager.Find<IModelEntity>(sideB);
            // Both sides must exist; if either is missing, existing modifiers stay and nothing is
            // added.
            if (a == null || b == null)
            {
                return;
            }

            var link = new bullet_light_link() { vo = this, a = a, b = b };

            // Each call with a nonzero sideA adds another link instead of replacing an earlier
            // one.
            bullet.modifiers.Add(link);
        }
    }
    #endregion

    #region 子弹位移信息
    [LuaCallCSharp, GCOptimize, LuaNameSpace]
    public struct Action_BulletTransform
    {
        public long id;
        public int index;
        public Vector3 position;
        public Vector3 rotate;
        public int bindscreen;
        public void Execute()
        {
            ClientBullet bullet = EntityManager.Find<ClientBullet>(id);
            if (bullet == null)
            {
                return;
            }
            
            // Only serverPos is set here, not the current position (Action_BulletAdd also calls
            // MoveTo); orientation is the yaw component rotate.y.
            bullet.serverPos = position;
            bullet.rotate = Quaternion.Euler(rotate);
            bullet.orientation = rotate.y;
        }
    }
    #endregion

    #region 应用buff控制
    [LuaCallCSharp, GCOptimize, LuaNameSpace]
    public struct Action_BuffControl
    {
        public long id;
        public int mode;

        public void Execute()
        {
            var character = EntityManager.Find<IModelEntity>(id);
            if (ReferenceEquals(character, null))
            {
                BridgeNotify.ReportMissingEntity(id);
                return;
            }

            // Buff control is limited to the followed host; any other entity is logged as an error
            // and ignored.
            if (!ReferenceEquals(character, SceneCenter.followTarget))
            {
                UnityEngine.Debug.LogError($"Host[{id}] is not followTarget");
                return;
            }

            // The auxiliary is created once per entity and reused, so repeated messages only
            // overwrite its mode.
            var control = character.GetAttach<Aux_ServerBuffControl>();
            if (control == null)
            {
                control = new Aux_ServerBuffControl();
                character.Attach(control);
            }
            control.mode = mode;
        }
    }

    public class Aux_ServerBuffControl : DataAuxilary, IControlModeModifier
    {
        public int mode;
        /// <summary>
        /// Replaces the computed control mode outright with the server mode and leaves xor
        /// unchanged.
        /// </summary>
        public void Modify(IModelEntity self, ref BuffControlMode value, ref BuffControlMode xor)
        {
            value = (BuffControlMode)mode;
        }
    }

    #endregion
}
