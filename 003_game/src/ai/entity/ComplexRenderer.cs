/*
 * Groups several child renderers under one GameObject and drives them all from a single tick.
 * Children are installed through BeginAdd, Add and EndAdd, called in that order. EndAdd marks the
 * set dirty, so the next OnTick ticks every child, then picks the physics child, links bones and
 * raises OnModelChanged. Lookups by name, name hash or supported bone search the child array in
 * order.
 */
using System.Collections.Generic;
using game.ai.auxliliary;
using game.manager;
using game.mono.avatar;
using game.physic;
using pure.database;
using pure.physic;
using pure.stateMachine;
using pure.stateMachine.core;
using pure.utils.memory;
using UnityEngine;

namespace game.ai.entity
{
    // 在内存中组合多个模块
    // 任意激活的分模块变化会导致整体刷新。
    public class ComplexRenderer : RendererCore
    {
        /// <summary>
        /// Counter used only to number the generated GameObject names.
        /// </summary>
        private static int count=0;
        public string name
        {
            get { return model.name; }
            set { model.name = value; }
        }


        private int _index = 0;

        public ComplexRenderer()
        {
            // Each instance gets its own GameObject on layer 16 with an entity_ref pointing back
            // to this renderer. It is parented under the scene root only when a root exists.
            GameObject o = new GameObject("complex " + (count++)) {layer = 16};
            o.AddComponent<entity_ref>().render=this;
            model = o;

            transform = o.transform;

            if (SceneCenter.root)
            {
                transform.SetParent(SceneCenter.root.transform, true);
            }

        }

        /// <summary>
        /// Readable only inside this class. Setting it to true causes one physics and bone relink
        /// on the next tick.
        /// </summary>
        internal bool childDirty
        {
            private get;
            set;
        }

        private IChildRenderer[] _children = ZeroBuffer<IChildRenderer>.Buffer;

        /// <summary>
        /// Starts locked, so Add throws until BeginAdd has been called.
        /// </summary>
        private bool _locked = true;
        public int numChildren
        {
            get
            {
                if (_children==null)
                {
                    return 0;
                }
                return _children.Length;
            }
        }

        public override void GetMaterials(List<Material> to)
        {
            foreach (IChildRenderer c in _children)
            {
                c.GetMaterials(to);
            }
        }

        /// <summary>
        /// Exits and drops all current children, then opens num slots. Adding more than num
        /// children overflows the array.
        /// </summary>
        public void BeginAdd(int num)
        {
            clear_children();
            _index = 0;
            _children = new IChildRenderer[num];
            _locked = false;
        }

        /// <summary>
        /// Children get consecutive indexes starting at 0, and Enter runs as each one is added.
        /// </summary>
        public void Add(IChildRenderer child)
        {
            if (_locked)
            {
                throw new System.Exception("locked");
            }
            child.index = _index;
            _children[_index] = child;
            child.Enter(this);
            _index++;
        }

        public void EndAdd()
        {
            _locked = true;
            childDirty = true;
        }

        /// <summary>
        /// All children share one context that starts at frame -1. Children are ticked every frame,
        /// but the relink runs only after the dirty flag has been set.
        /// </summary>
        protected override void OnTick()
        {
            ChildContext context = new ChildContext {frame = -1};
            for (int i = 0; i < _children.Length; i++)
            {
                _children[i].Tick(ref context);
            }

            if (childDirty)
            {
                childDirty = false;
                update_physic();

                foreach (IChildRenderer child in _children)
                {
                    child.LinkBone();
                }

                OnModelChanged();
            }
        }

        /// <summary>
        /// The first child in array order that is visible, has a model and has the Collider setting
        /// drives physics. An Aux_Physic is attached if the entity has no IAuxPhysic. Every other
        /// child gets isPhysic false, and if no child qualifies, none is physic.
        /// </summary>
        private void update_physic()
        {
            IChildRenderer main = null;
            for (int i = 0; i < _children.Length; i++)
            {
                IChildRenderer child = _children[i];
                if (!child.visible) continue;
                if (!child.model) continue;
                if ((child.setting & ChildRendererSetting.Collider) == 0) continue;

                IAuxPhysic p = this.entity.GetAttach<IAuxPhysic>()??this.entity.Attach(new Aux_Physic());

                p.ChangeModel(child.model);

                main = child;
                break;
            }
            foreach (IChildRenderer child in _children)
            {
                child.isPhysic = child == main;
            }
        }

        /// <summary>
        /// Two passes give the physics child priority: a bone supported by both it and another
        /// child resolves to the physics child. Children that have stopSupport set or are not
        /// visible are skipped, and null means no match.
        /// </summary>
        public IChildRenderer FindSupport(string bone)
        {
            foreach (IChildRenderer child in _children)
            {
                if (child.stopSupport) continue;
                if (!child.visible) continue;
                if (!child.isPhysic) continue;

                if (child.SupportBone(bone))return child;
            }
            foreach (IChildRenderer child in _children)
            {
                if (child.stopSupport) continue;
                if (!child.visible) continue;
                if (child.isPhysic) continue;

                if (child.SupportBone(bone)) return child;
            }
            return null;
        }

        public override IChildRenderer GetChildByName(string child)
        {
            foreach (IChildRenderer renderer in _children)
            {
                if (renderer.name == child)
                {
                    return renderer;
                }
            }
            return null;
        }

        public override IChildRenderer GetChild(int namehash)
        {
            foreach (IChildRenderer renderer in _children)
            {
                if (renderer.namehash == namehash)
                {
                    return renderer;
                }
            }
            return null;
        }

        private void clear_children()
        {
            if (_children != null)
            {
                foreach (IChildRenderer child in _children)
                {
                    child.Exit();
                }
            }

            _children = ZeroBuffer<IChildRenderer>.Buffer;
        }

        /// <summary>
        /// bone is compared with each child's namehash.
        /// </summary>
        public override GameObject GetPrefab(int bone)
        {
            if (_children != null)
            {
                foreach (IChildRenderer child in _children)
                {
                    if (child.namehash == bone)
                    {
                        return child.prefab;
                    }
                }
            }
            return null;
        }

        protected override void SetRenderEnable(bool val)
        {
        }

        /// <summary>
        /// Children exit before the base teardown runs.
        /// </summary>
        protected override void OnExit()
        {
            clear_children();
            base.OnExit();
        }
    }
}
