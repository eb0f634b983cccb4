/*
 * Sizes a map RectTransform to the map sprite and scrolls its ScrollRect to the followed unit.
 * When enabled it looks up any missing rect or map control, sets the size, and centres once; a
 * scene change only resizes. Its tick and the offset and rotation setters do nothing.
 */
using game.manager;
using pure.ticker;
using pure.ui;
using pure.utils.mathTools;
using UnityEngine;
using UnityEngine.EventSystems;

namespace game.ui
{


    public abstract class MapSize_Dll : UIBehaviour, IMapControl, ITicker
    {

        public ScrollRect_Dll scroll;
        [SerializeField] private RectTransform _rectTransform;
        [SerializeField] private MapControl_Dll _control;


        protected override void OnEnable()
        {
            base.OnEnable();
            if (!_rectTransform)
            {
                _rectTransform = GetComponent<RectTransform>();
            }
            if (!_control)
            {
                _control = GetComponentInParent<MapControl_Dll>();
            }
            update_size();
            follow_camera();
        }


        void ITicker.Tick(double now)
        {

        }

        void follow_camera()
        {
            if (!scroll) return;
            var center = SceneCenter.followTarget;
            if (center == null) return;
            if (_control.TryWorld2Map(center.position, out Vector2 pos))
            {
                var size = _rectTransform.rect.size;
                var pivot = _rectTransform.pivot;
                // The map point is measured from the pivot, so it is shifted to the rect's
                // lower-left corner before going to world space. With size 1000x800, pivot 0.5 and
                // map point (600,400), the result is (100,0).
                pos.x -= size.x * pivot.x;
                pos.y -= size.y * pivot.y;
                pos = transform.TransformPoint(pos);
                scroll.ScrollTo(pos);
            }

        }

        void update_size()
        {
            if (!_control) return;
            var sprite = _control.GetSprite();
            if (sprite)
            {
                var rect = sprite.textureRect;
                // The rect size is the sprite's texture rect scaled by the control's image scale;
                // with no sprite, the size is left as it is.
                _rectTransform.sizeDelta = rect.size * _control.GetImageScale();
            }
        }


        Vector2 IMapControl.offset
        {
            set
            {

            }
        }

        float IMapControl.cameraRotate
        {
            set
            {

            }
        }

        void IMapControl.OnSceneChange()
        {
            update_size();
        }
        
    }
}
