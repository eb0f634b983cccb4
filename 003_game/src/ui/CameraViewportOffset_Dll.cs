/*
 * Registers itself with the scene's camera control while enabled and unregisters when disabled.
 * The camera control can then read the serialized offset through the ICameraViewportModifier
 * interface.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using game.manager;
using game.cam;

namespace game.ui
{
    public abstract class CameraViewportOffset_Dll : UIBehaviour, ICameraViewportModifier
    {
        ICameraControl _setting;
        [SerializeField] Vector2 _offset;

        protected override void OnEnable()
        {
            _setting = SceneCenter.camCtrl;
            if (_setting != null)
                _setting.Add(this);
        }

        protected override void OnDisable()
        {
            if (_setting != null)
                _setting.Remove(this);
        }

        public Vector2 offset { get { return _offset; } set { _offset = value; } }
    }
}
