/*
 * Scrolls the map image so the followed character stays in view without passing the sprite bounds.
 * Each tick it updates the image zoom. When the character has moved, it converts the position to
 * map coordinates and shifts that point so the view stays inside the sprite. It then passes the
 * point to the map control as the children's offset and to the image as its position.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using game.manager;
using game.ai.entity;
using pure.ticker;
using game.physic;

namespace game.ui
{
    [RequireComponent(typeof(MapControl_Dll))]
    public abstract class MapFollow_Dll : UIBehaviour, IMapControl, ITicker
    {
        public MapControl_Dll control;
        public ScrollImage_Dll image;

        Vector3 _charPosition;

        protected override void OnEnable()
        {
            if (!control)
                control = GetComponent<MapControl_Dll>();
            // The marker differs from any real position except (-1,-1,-1), so the first tick
            // recomputes the view.
            _charPosition = -Vector3.one;
        }

        public void Tick(double now)
        {
            if (!isActiveAndEnabled) return;
            var character = SceneCenter.followTarget as IModelEntity;
            if (character == null)
                return;
            var scale = control.GetImageScale();
            image.zoom = scale;
            if (character.position == _charPosition) return;
            Vector2 map_pos;
            if (!control.TryWorld2Map(character.position, out map_pos))
                return;

            Rect rect = image.GetPixelAdjustedRect();
            Vector2 viewOffset = rect.size;
            Vector2 anchor = image.anchor;

            Rect spriteRect = image.sprite.rect;
            Vector2 max = spriteRect.position + spriteRect.size * scale;

            Vector3 leftBottom = map_pos - Vector2.Scale(viewOffset, anchor);
            // Clamps per axis. With a view 400 wide, anchor 0.5 and map_pos.x 100, leftBottom.x is
            // -100, so map_pos.x is pushed to 200.
            for (int i = 0; i < 2; i++)
            {
                if (leftBottom[i] < 0f)
                {
                    map_pos[i] -= leftBottom[i];
                    leftBottom[i] = 0f;
                }

                var overcome = max[i];
                if (leftBottom[i] > overcome - viewOffset[i])
                {
                    map_pos[i] += overcome - viewOffset[i] - leftBottom[i];
                    leftBottom[i] = overcome - viewOffset[i];
                }
            }
            control.SetOffset(map_pos);
            image.position = map_pos;
            _charPosition = character.position;
        }

        public Vector2 offset
        {
            get;
            set;
        }

        public float cameraRotate { get; set; }

        public void OnSceneChange()
        {
        }
    }
}
