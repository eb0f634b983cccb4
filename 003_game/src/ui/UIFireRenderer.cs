/*
 * Renders a preview entity through an existing object and its avatar. On enter the avatar's
 * animation collection is copied into the entity; on each tick the entity's state is copied back
 * to the avatar.
 */
using System.Collections.Generic;
using game.ai.entity;
using UnityEngine;

namespace game.ui
{
    class UIFireRenderer : RendererCore
    {
        private AvatarImage3D_Dll _avatar;
        private AnimCollection _ac;

        public override GameObject GetPrefab(int bone)
        {
            // No avatar means no bone prefab.
            if (!_avatar) return null;
            return _avatar.BonePrefab(bone);
        }

        public UIFireRenderer(GameObject o, AvatarImage3D_Dll avatar)
        {
            model = o;
            transform = model.transform;
            _avatar = avatar;
            // With a null avatar _ac is null, and OnEnter and OnTick do nothing.
            _ac = avatar?.anim;
            OnModelChanged();
        }

        public override void GetMaterials(List<Material> to) { }

        protected override void OnEnter()
        {
            if (_ac != null) entity.animCollection.Copy(_ac);
        }

        protected override void OnTick()
        {
            if (_ac != null) _ac.Copy(entity.animCollection);
        }

        /// <summary>
        /// Clearing _ac stops any further copying after exit.
        /// </summary>
        protected override void OnExit() { _ac = null; }
    }
}
