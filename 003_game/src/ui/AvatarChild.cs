/*
 * Base for the per-part renderers that an AvatarImage3D_Dll builds from its parts list. The owner
 * fills image, info and bone, calls Enter, and later drives Render, Change, Exit and the other
 * abstract hooks. Derived parts use SetLayer and UpdateTransform to follow the owner's canvas
 * culling layer and one of its bones.
 */
using System;
using System.Diagnostics;
using game.ai.entity;
using pure.utils.memory;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace game.ui
{
    abstract class AvatarChild
    {
        internal AvatarImage3D_Dll image;
        internal AvatarImage3D_Dll.AvatarPart info;
        internal int bone;
        protected void Invoke()
        {
            image.OnRenderChange();
        }

        /// <summary>
        /// False whenever no owning image is set, so a missing owner never forces instant loading.
        /// </summary>
        internal bool instantLoad
        {
            get { return image && image.instantLoad; }
        }

        internal abstract void Enter();
        internal abstract void Exit();
        internal abstract void Render();
        internal abstract void Change(RenderSlot slot);
        internal abstract void OnOrderChange(int v);
        internal abstract void ClearAnimator();
        internal abstract Transform Find(int bone);

        internal virtual GameObject prefab
        {
            get { return null; }
        }
        /// <summary>
        /// Does nothing unless the owner's canvas has autoLayer set; then the whole hierarchy under
        /// go takes the canvas cull mask.
        /// </summary>
        protected void SetLayer(GameObject go)
        {
            if (!go) return;
            var c = image.canvas;
            if (!c.autoLayer) return;
            GameObjectUtils.SetLayerRecusive(go.transform, c.cullMask);
        }

        /// <summary>
        /// Hash of info.baseBone, computed on first use in UpdateTransform; zero means not yet
        /// computed.
        /// </summary>
        private int _base;
        /// <summary>
        /// With no base bone, mode None, or a base bone the owner cannot find, the child goes back
        /// to its parent's origin. Position mode copies only the world position; any other mode
        /// also copies rotation and uses the bone's local scale as the child's local scale.
        /// </summary>
        protected void UpdateTransform(Transform child)
        {
            if (!child) return;
            if (string.IsNullOrEmpty(info.baseBone) || info.mode == BoneBundleMode.None)
            {
                child.localPosition = Vector3.zero;
                return;
            }

            if (_base == 0)
                _base = RoleBone.Hash(info.baseBone);
            var b = image.GetBone(_base);
            if (!b)
            {
                child.localPosition = Vector3.zero;
                return;
            }

            if (info.mode == BoneBundleMode.Position)
            {
                child.position = b.position;
                return;
            }

            child.position = b.position;
            child.rotation = b.rotation;
            child.localScale = b.localScale;
        }

    }
}
