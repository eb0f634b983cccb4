/*
 * Owns one 3D space object under the space manager's world. It holds the portrait's model and that
 * model's IPortraitAct components, and renders the model through a camera fitted by SpaceUtils.
 * SetModel clears the previous model and its actions before adopting the new one. Dispose
 * unregisters from the manager, returns the children to the pool and destroys the space object.
 */
using System.Collections.Generic;
using UnityEngine;
using pure.utils.memory;

namespace game.ui
{
    /// <summary>
    /// managed entity that can be rendered into portrait
    /// </summary>
    public class PortraitSpace3D
    {
        private UIPortrait_Dll _portrait;

        private RectTransform _rectTransform;

        public Transform world { get; private set; }

        private IPortraitAct[] _actions;

        private UISpaceManager_Dll _manager;

        public PortraitSpace3D(UIPortrait_Dll portrait, UISpaceManager_Dll spaceManager)
        {
            this._portrait = portrait;
            this._rectTransform = portrait.rectTransform;
            this._manager = spaceManager;
            // Parented with its world position kept, so the new space object stays at its default
            // origin in world coordinates.
            var w = new GameObject() {name = "space"};
            world = w.transform;
            world.SetParent(_manager.world, true);

        }

        private void UpdateLayer(int ly)
        {
            world.SetLayerRecusive(ly);
        }

        public void RemoveAllChildren()
        {
            // Actions are disposed before their model goes back to the pool.
            KillActions();

            if (!world)
                return;
            while (world.childCount > 0)
            {
                var ch = world.GetChild(0);
                GameObjectPool.Back(ch.gameObject);
                // A child that is still under world after pooling is detached, so every pass
                // shrinks childCount.
                if (ch && ch.parent == world)
                    ch.SetParent(null, false);
            }
        }

        /// <summary>
        /// Puts the model under world on the portrait layer (23) and starts its IPortraitAct
        /// components.
        /// </summary>
        public void SetModel(GameObject model)
        {
            RemoveAllChildren();
            model.transform.SetParent(world, false);
            UpdateLayer(23);
            _actions = model.GetComponents<IPortraitAct>();
            for (int i = 0; i < _actions.Length; ++i)
                _actions[i].StartAction(model, world);
        }

        /// <summary>
        /// Fits the render camera to the portrait's screen area (Cut/CutAndScale crop, Scale
        /// scales) using the model's PortraitSetting_Dll, then renders the space.
        /// </summary>
        public void DoRender(Camera renderCamera, Camera canvasCamera, Vector2 pixelViewport)
        {
            if (!world || world.childCount == 0) return;
            // The first PortraitSetting_Dll found under world supplies the framing. Without one,
            // nothing is rendered.
            var setting = world.GetComponentInChildren<PortraitSetting_Dll>();
            if (!setting) return;
            renderCamera.clearFlags = _portrait.clearFlag;
            if (_portrait.renderMode == UIPortrait_Dll.Mode.Scale)
                SpaceUtils.Scale(renderCamera, _rectTransform, setting);
            else
                SpaceUtils.Crop(renderCamera, _rectTransform, pixelViewport, setting, _portrait.renderMode == UIPortrait_Dll.Mode.CutAndScale);
            renderCamera.Render();
        }

        private void KillActions()
        {
            if (_actions != null)
            {
                for (int i = 0; i < _actions.Length; ++i)
                {
                    _actions[i].Dispose();
                }

                _actions = null;
            }
        }

        public void Dispose()
        {
            if (_manager)
            {
                _manager.Remove(this);
                // The manager reference is cleared after unregistering, so a second Dispose skips
                // Remove.
                _manager = null;
            }

            RemoveAllChildren();
            if (world)
                GameObjectUtils.DestroyImmediate(world.gameObject);
        }
    }
}
