/*
 * Holds two parts: a tree of dialog nodes that turns itself into Lua tables, and more Lua-callable
 * client actions for buff effects and bullets. Dialog nodes are built on GenericTreeArray; ToLua
 * on a group or root walks its children recursively, and each node kind writes its own keys, with
 * a cmd key marking content and button entries. The client actions follow the same pattern as the
 * other action structs: find the target by id, then attach or detach auxiliaries that render a
 * buff, draw a bullet or bind it.
 */
namespace game.ai.dialog
{
    using game.ai.scenetree;

    using pure.database.tree;
    using pure.lua;

    using XLua;

    public abstract class DialogBase : GenericTreeArray<DialogBase>
    {
        public bool enabled = true;
        public abstract LuaTable ToLua();
    }

    public sealed class Dialog_Button : DialogBase
    {
        public SpeakPhase phase;
        public string style;
        public override LuaTable ToLua()
        {
            // A button is emitted only when style is null or empty; a styled button returns null,
            // which Dialog_Group leaves out of its children.
            if (!string.IsNullOrEmpty(style))
            {
                return null;
            }
            var table = LuaManager.NewTable();
            table.Set(nameof(phase), (int)phase);
            table.Set(nameof(style), style);
            table.Set( "cmd", "button");
            return table;
        }
    }

    public sealed class Dialog_Content : DialogBase
    {
        public int langKey;
        public string audio;
        public int heroId;
        public bool drawIcon;
        public string icon;
        public string nameIcon;
        public bool forHost;

        public override LuaTable ToLua()
        {
            var table = LuaManager.NewTable();
            table.Set("cmd", "content");
            table.Set(nameof(langKey), this.langKey);
            table.Set(nameof(forHost), this.forHost);
            // Optional strings are omitted when null or empty, so Lua sees nil rather than an
            // empty string.
            if (!string.IsNullOrEmpty(icon))
            {
                table.Set(nameof(icon), icon);
            }
            if (!string.IsNullOrEmpty(nameIcon))
            {
                table.Set(nameof(nameIcon), nameIcon);
            }

            // -1 means no hero, so the key is left out; any other value, 0 included, is written.
            if (heroId != -1)
            {
                table.Set(nameof(heroId), heroId);
            }

            if(!string.IsNullOrEmpty(audio))
            {
                // Only the file name of the audio path is sent, through FileTools.GetFileName.
                table.Set(nameof(audio), pure.utils.fileTools.FileTools.GetFileName(audio));
            }
            return table;
        }
    }

    public sealed class Dialog_Group : DialogBase
    {
        public int langKey;

        public int nodeType;

        public float weight;

        public override LuaTable ToLua()
        {
            var table = LuaManager.NewTable();
            table.Set(nameof(langKey), this.langKey);
            table.Set(nameof(nodeType), nodeType);
            table.Set(nameof(weight), weight);
            // children is a 1-based Lua array kept dense: idx advances only for non-null results,
            // so with a styled button first and two contents after it, the contents land at 1 and
            // 2.
            var children = LuaManager.NewTable();
            int idx = 1;
            for (int i = 0; i < this.numChildren; i++)
            {
                LuaTable child = GetChildAt(i).ToLua();
                if (child != null)
                {
                    children.Set(idx, child);
                    ++idx;
                }
            }

            table.Set(nameof(children), children);
            return table;
        }
    }



    public sealed class DialogRoot : DialogBase
    {
        /// <summary>
        /// The root writes only an array of its children, with no cmd or fields of its own.
        /// </summary>
        public override LuaTable ToLua()
        {
            LuaTable table = LuaManager.NewTable();
            for (int i = 0; i < this.numChildren; i++)
            {
                // Here each index follows the child's position directly (i + 1), and null results
                // are not filtered out as they are in Dialog_Group.
                table.Set(i + 1, GetChildAt(i).ToLua());
            }

            return table;
        }
    }
}

namespace game.ai.client
{
    using game.ai.entity;
    using game.lua;
    using game.manager;
    using game.mono.fx;

    using pure.lua;
    using pure.scene.asset;
    using pure.utils.fileTools;
    using pure.utils.mathTools;

    using UnityEngine;

    using XLua;

    #region buff表现


    /// <summary>
    /// frame acts as a switch: a nonzero value attaches a bone-following effect for buffId, and
    /// zero removes every such effect with that buffId.
    /// </summary>
    [LuaCallCSharp, GCOptimize, LuaNameSpace]
    public struct Action_BuffShow
    {
        public long id;
        public long frame;
        public double duetime;
        public long buffId;

        public int bone;

        public HashCode prefab;

        #region cb
        /// <summary>
        /// Auxiliary renderer on the entity; the base constructor receives the prefab path and due
        /// time, and this override moves the effect to one bone slot on each position update.
        /// </summary>
        private class buff_server_renderer : AuxRendererBase, IAuxBuff
        {
            public long buffId { get; internal set; }
            internal int bone;
            public buff_server_renderer(string prefab, double due) : base(prefab, due)
            {
            }

            protected override void UpdatePosition(Transform go, double now)
            {
                if (!go)
                {
                    return;
                }

                BoneSlot slot = entity.boneCollection.GetSlot(bone);
                go.position = slot.position;
            }
        }
        #endregion

        public void Execute()
        {
            var entity = EntityManager.Find<IModelEntity>(id);
            if (entity == null)
            {
                BridgeNotify.ReportMissingEntity(id);
                return;
            }

            if (frame != 0)
            {
                // prefab is a hash resolved to an asset path; an unknown hash shows nothing.
                string asset = pure.assetdb.AssetUtils.GUIDToPath<GameObject>(prefab);
                if (string.IsNullOrEmpty(asset))
                {
                    return;
                }

                var buff = new buff_server_renderer(asset, duetime) { buffId = buffId, bone = bone };
                entity.Attach(buff);
            }
            else
            {
                // Attachments are walked from the end so that Detach(idx) cannot shift an entry
                // not yet visited; every match is removed, not only the first.
                int idx = entity.countAttaches;
                while (--idx >= 0)
                {
                    if (entity.GetAttachAt(idx) is buff_server_renderer renderer && renderer.buffId == this.buffId)
                    {
                        entity.Detach(idx);
                    }
                }
            }
        }
    }

    #endregion

    #region 子弹表现
    [LuaCallCSharp, GCOptimize, LuaNameSpace]
    public struct Action_BulletAdd
    {
        public long id;
        public long owner;
        public int index;
        public Vector3 position;
        public Vector3 rotate;

        public Vector3 velocity;

        public HashCode prefab;

        public int bindscreen;

        private void add_renderer(pure.stateMachine.IComplexEntity e)
        {
            // Renderers are keyed by index, so a repeated add for the same index does not stack a
            // second visual.
            foreach (var aux in e.GetAttachs<ai.firefx.BulletRenderer>())
            {
                if (aux.idx == index)
                {
                    return;
                }
            }

            string asset = pure.assetdb.AssetUtils.GUIDToPath<GameObject>(prefab);
            if (string.IsNullOrEmpty(asset))
            {
                return;
            }

            e.Attach(new ai.firefx.BulletRenderer(asset) { idx = index });
        }

        public void Execute()
        {
            // When bullet drawing is switched off, only bullets owned by the followed host are
            // still created.
            if (!BrigeAutoFight.GetDrawBullet())
            {
                var host = SceneCenter.followTarget as IModelEntity;
                if (host == null || host.id != owner)
                {
                    return;
                }
            }

            // The first message for an id creates, starts and registers the bullet; later messages
            // reuse it.
            ClientBullet bullet = EntityManager.Find<ClientBullet>(id);
            if (bullet == null)
            {
                bullet = new ClientBullet();
                bullet.id = id;
                bullet.owner = owner;
                bullet.Start();
                EntityManager.Add(bullet);
            }
            add_renderer(bullet);
            bullet.MoveTo(position);
            float deltaTime = UnityEngine.Time.deltaTime;
            // serverPos is set one frame ahead along velocity: with velocity (10,0,0) and
            // deltaTime 0.02 it becomes position + (0.2,0,0), while MoveTo places the bullet at
            // position itself.
            bullet.serverPos = position + velocity * deltaTime;
            bullet.rotate = Quaternion.Euler(rotate);
            bullet.orientation = rotate.y;
        }
    }
    #endregion

    #region 子弹绑定
    [LuaCallCSharp, GCOptimize, LuaNameSpace]
    public struct Action_BulletBind
    {
        public long id;
        public int bone;
        public long target;
        public int orient;
        public Vector3 offset;
        public Vector3 rotate;
        public void Execute()
        {
            ClientBullet bullet = EntityManager.Find<ClientBullet>(id);
            if (bullet == null)
            {
                return;
            }
            // The bind auxiliary is attached once and then reused; it and bullet.binding each
            // receive a copy of this struct.
            var bind = bullet.GetAttach<Aux_ClientBulletBind>();
            if (bind == null)
            {
                bind = bullet.Attach(new Aux_ClientBulletBind());
            }
            bind.info = this;
            bullet.binding = this;
        }

        /// <summary>
        /// A binding counts as present only when target is nonzero, so a default struct converts to
        /// false.
        /// </summary>
        public static implicit operator bool(Action_BulletBind exists)
        {
            return exists.target != 0L;
        }
    }
    #endregion
}
