/*
 * Shows a 3D avatar inside a UI canvas by building a hidden root GameObject under canvas.space and
 * one AvatarChild per entry in parts. OnEnter builds the root and children, and ChangeRenderer
 * stores render slots and flags them as pending. Each OnRender reparents the root if the canvas
 * space changed, applies pending slots once through draw_data, positions and turns the root
 * according to policy, then renders every child. Animator parameters are queued through
 * AnimatorSetJob on the shared anim collection, and OnExit tears the children down and parks or
 * destroys the root.
 */
using System;
using game.ai.entity;
using pure.database;
using pure.lang;
using pure.ui;
using pure.utils.memory;
using pure.utils.task;
using UnityEngine;
using XLua;

namespace game.ui
{
    public abstract class AvatarImage3D_Dll: Graphic3D,IUIElement
    {
        public float orient=180;
        [NonSerialized] public float rotate;
        /// <summary>
        /// Yaw in degrees for the root; for example, orient 180 plus rotate 30 gives a rotation of
        /// 210 around Y. OnEnter resets rotate to zero.
        /// </summary>
        private float orientation
        {
            get { return this.orient + this.rotate; }
        }
        
        [Serializable]
        public struct AvatarPart
        {
            public string name;
            public string baseBone;
            public BoneBundleMode mode;
            public RendererType type;
        }

        /// <summary>
        /// Each entry becomes one child in make_children, at the same index: Simple parts become
        /// bone renderers and Complex parts become combined renderers.
        /// </summary>
        public AvatarPart[] parts = new AvatarPart[0];

        internal readonly AnimCollection anim=new AnimCollection();
        private GameObject _root;

        public override GameObject renderTarget
        {
            get { return this._root; }
        }

        public Transform rootTransform
        {
            get { return this._root ? this._root.transform : null; }
        }

        private AvatarChild[] _children;

        private RenderSlot[] _slots;

        /// <summary>
        /// Tracks pending work; only the Data flag is used here, set when slots change and consumed
        /// by draw_data.
        /// </summary>
        private pure.utils.task.InvalidateCache _invalid = new pure.utils.task.InvalidateCache();
        /// <summary>
        /// Slots kept from before an earlier exit are flagged again, so they are applied to the
        /// freshly created children on the next render.
        /// </summary>
        protected override void OnEnter()
        {
            this.make_root();
            this.make_children();
            if (_slots != null)
                this._invalid.Add(InvalidateType.Data);
            this.rotate = 0;
        }

        public bool clearAnimatorOnDisable = true;

        /// <summary>
        /// Every child is built before any Enter call, so a child's Enter already sees the full
        /// array through GetBone or BonePrefab. A part type other than Simple or Complex throws and
        /// leaves the array partly filled.
        /// </summary>
        private void make_children()
        {
            this._children = new AvatarChild[this.parts.Length];
            for (int i = 0; i < this.parts.Length; i++)
            {
                var e = this.parts[i];
                
                switch (e.type)
                {
                    case RendererType.Simple:
                        this._children[i] = new AvatarImageBone()
                        {
                            info = e,
                            bone = RoleBone.Hash(e.name)
                        };
                        break;
                    case RendererType.Complex:
                        this._children[i] = new AvatarImageCombine()
                        {
                            info = e,
                            bone = RoleBone.Hash(e.name)
                        };
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            for (int i = 0; i < this._children.Length; ++i)
            {
                this._children[i].image = this;
                this._children[i].Enter();
            }
        }

        /// <summary>
        /// Drops pending trigger parameters on the main animator and on every child, then puts the
        /// root back at the canvas-space origin facing the current orientation.
        /// </summary>
        public void OnFire()
        {
            this.clear_animator();
            reset_position();
        }
        
        private void clear_animator()
        {
            this.anim.main.RemoveByType( AnimatorControllerParameterType.Trigger);
            if (this._children != null)
            {
                for (int i = 0; i < this._children.Length; i++)
                {
                    var e = this._children[i];
                    e.ClearAnimator();

                }
            }
        }

        private void reset_position()
        {
            if (!this._root) return;

            this._root.transform.localPosition = Vector3.zero;
            this._root.transform.localRotation = Quaternion.Euler(0, this.orientation, 0);
        }


        /// <summary>
        /// Reuses a root that remove_root parked under the long-lived object. Otherwise it creates
        /// one with DontSave and NotEditable, so the root is neither saved with the scene nor
        /// editable in the inspector. In both cases the root is reparented, put on the UI layer,
        /// reset and activated.
        /// </summary>
        private void make_root()
        {
            if(!this._root)
                this._root=new GameObject{name="__AVATAR_ROOT_$" + name + "__",hideFlags = HideFlags.DontSave|HideFlags.NotEditable};
            this._root.transform.SetParent(canvas.space);
            this._root.layer = pure.physic.LayerType.UI;
            this._root.transform.localPosition = Vector3.zero;
            this._root.transform.localRotation = Quaternion.Euler(0, this.orientation, 0);
            
            GameObjectUtils.SetActive(this._root, true);
        }



        internal void OnRenderChange()
        {
            
        }

        /// <summary>
        /// Returns the prefab of the first child whose bone hash equals bne, or null when none
        /// matches or the children are not built.
        /// </summary>
        internal GameObject BonePrefab(int bne)
        {
            if (_children == null) return null;
            foreach (var child in _children)
            {
                if (child.bone == bne)
                    return child.prefab;
            }
            return null;
        }

        private AvatarChild find_child_type(RendererType t)
        {
            if (this._children == null) return null;
            foreach (var e in this._children)
            {
                if (e.info.type == t) return e;
            }

            return null;
        }

        private AvatarChild find_child_bone(int bone)
        {
            if (this._children == null) return null;
            foreach (var e in this._children)
            {
                if (e.bone == bone) return e;
            }

            return null;
        }

        /// <summary>
        /// Asks each child in part order and returns the first transform found, so an earlier part
        /// wins when two parts contain the same bone.
        /// </summary>
        internal Transform GetBone(int bone)
        {
            if (this._children == null) return null;
            foreach (var e in this._children)
            {
                var j = e.Find(bone);
                if (j) return j;
            }

            return null;
        }

        public void SetAnimator(int p,int v)
        {
            new AnimatorSetJob().Call(this.anim.main, p, AnimatorControllerParameterType.Int, v);
        }

        /// <summary>
        /// Bool parameters are sent as floats: 1 for true and 0 for false.
        /// </summary>
        public void SetAnimator(int p,bool v)
        {
            new AnimatorSetJob().Call(this.anim.main, p, AnimatorControllerParameterType.Bool, v ? 1f : 0f);

        }

        public void SetAnimator(int p,float v)
        {
            new AnimatorSetJob().Call(this.anim.main, p, AnimatorControllerParameterType.Float, v);

        }

        /// <summary>
        /// Copies the other collection's main parameters; copying from itself is skipped.
        /// </summary>
        public void SetAnimator(AnimCollection c)
        {
            if (ReferenceEquals(c, this.anim)) return;
            this.anim.main.Copy(c.main);
        }

        
        /// <summary>
        /// A null table becomes an empty slot array, which replaces the pending slots without
        /// applying anything.
        /// </summary>
        public void ChangeRenderer(LuaTable tb)
        {
            
            var slots = tb !=null ? tb.Cast<RenderSlot[]>() : ZeroBuffer<RenderSlot>.Buffer;
            ChangeRenderer(slots);
        }

        public void ChangeRenderer(RenderSlot[] slots)
        {
            this._slots = slots;
            this._invalid.Add(InvalidateType.Data);
        }

        /// <summary>
        /// Runs at most once per change: it returns unless Data is flagged, and it clears all flags
        /// before applying. A slot equal to DisplayAnimation sets an Int animator parameter, with
        /// m2 as key and m3 as value. A slot equal to DisplayMain or DisplayAux goes to the first
        /// Complex child after its triggers are cleared. A slot equal to DisplayBone goes to the
        /// child with that bone hash. A value that has one of these bits but equals none of the
        /// three exactly is skipped.
        /// </summary>
        private void draw_data()
        {
            if (!_invalid.Contains(InvalidateType.Data)) return;
            this._invalid.Clear();
            if (this._slots == null || this._slots.Length==0) return;
            foreach (var slot in this._slots)
            {
                var ix = slot;
                if (ix.rdisplay == RenderDisplay.DisplayAnimation)
                {
                    new AnimatorSetJob().Call(anim, ix.prefab.m2,AnimatorControllerParameterType.Int, ix.prefab.m3);
                }
                else if ((ix.rdisplay & RenderDisplay.DisplayBone) != 0 || (ix.rdisplay & RenderDisplay.DisplayAux) != 0 || (ix.rdisplay & RenderDisplay.DisplayMain) != 0)
                {
                    if (ix.rdisplay == RenderDisplay.DisplayMain || ix.rdisplay == RenderDisplay.DisplayAux)
                    {
                        var c = this.find_child_type(RendererType.Complex);
                        if (c != null)
                        {
                            this.clear_animator();
                            c.Change(ix);
                        }
                    }
                    else if (ix.rdisplay == RenderDisplay.DisplayBone)
                    {
                        var mt = this.find_child_bone(ix.bone);
                        if (mt != null)
                        {
                            mt.Change(ix);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing without a canvas or root. The root is moved back under canvas.space
        /// whenever the canvas space changes, and a rebuild is requested. Position and rotation are
        /// recomputed only for the flags set in policy.
        /// </summary>
        protected override void OnRender()
        {
            if (!canvas || !this._root ) return;
            if (canvas.space && this._root.transform.parent!=canvas.space)
            {
                this._root.transform.SetParent(canvas.space);
                MarkRebuild();
            }

            draw_data();
            if((this.policy&PositionPolicy.CalcPosition)!=0)
                this._root.transform.localPosition = CalcWorldByAnchor(anchor);
            if((this.policy&PositionPolicy.CalcRotation)!=0)
                this._root.transform.localRotation = Quaternion.Euler(0, this.orientation, 0);

            for (var i = 0; i < this._children.Length; ++i)
            {
                this._children[i].Render();
            }
        }

        /// <summary>
        /// Forwards the new order value unchanged to every child.
        /// </summary>
        public override void OnOrderChange(int v)
        {
            if (this._children != null)
            {
                for (int i = 0; i < this._children.Length; i++)
                {
                    var o = this._children[i];
                    o.OnOrderChange(v);
                }
            }
        }

        private void remove_children()
        {
            if (this._children != null)
            {
                for (var i = 0; i < this._children.Length; ++i)
                {
                    this._children[i].Exit();
                }

                this._children = null;
            }
        }

        /// <summary>
        /// When a long-lived object exists, the root is deactivated and kept under it, and the
        /// reference is kept so make_root reuses it. Otherwise the root is destroyed at once.
        /// </summary>
        private void remove_root()
        {
            if (!this._root) return;
            if (GameObjectUtils.longLiveObject)
            {
                GameObjectUtils.SetActive(this._root, false);
                this._root.transform.SetParent(GameObjectUtils.longLiveObject.transform);
                return;
            }
            DestroyImmediate(this._root);
            this._root = null;
        }

        /// <summary>
        /// Children exit before the root is removed. Animator parameters survive an exit only when
        /// clearAnimatorOnDisable is false.
        /// </summary>
        protected override void OnExit()
        {
            this.remove_children();
            this.remove_root();
            if (clearAnimatorOnDisable)
                anim.main.Clear();
        }

        /// <summary>
        /// Destroys the root even if it was parked under the long-lived object.
        /// </summary>
        protected override void OnDestroy()
        {
            if (this._root)
            {
                DestroyImmediate(this._root);
                this._root = null;
            }
        }

        string IUIElement.name
        {
            get { return name; }
        }

        Transform IUIElement.transform
        {
            get { return transform; }
        }
    }
}
