/*
 * Positions an isometric canvas and its IsoGraphics children relative to the render area of an
 * IsoCameraSetting_Dll. On enable it registers with the scene ticker, gathers children if none
 * were assigned and stretches its Z scale. OnSceneStart initializes each child with the render
 * area, and each tick moves the canvas according to mode and passes the render area to every
 * child. Without setting, nothing is scaled, positioned or ticked.
 */
using game.cam;
using game.mono.interfaces;
using game.mono.mono;
using pure.utils.mathTools;
using pure.utils.memory;
using UnityEngine;

namespace game.mono.isometric
{
    public abstract class IsoCanvas_Dll : TickableMono, IAwaker
    {
        public IsoCameraSetting_Dll setting;
        public PositionMode mode = PositionMode.Fix;
        public Rect boundary = new Rect(0, 0, 100, 100);
        public Vector2 pixelSize = new Vector2(320, 320);
        [SerializeField] IsoGraphics[] _children;

        public int pixelPerUnits => !setting ? 65 : setting.pixelPerUnit;

        public IsoGraphics[] children
        {
            get => _children;
            set => _children = value;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (_children == null || _children.Length == 0)
            {
                _children = GetComponentsInChildren<IsoGraphics>();
            }

            set_distorsion();
        }

        public void OnSceneStart()
        {
            if (_children == null)
            {
                return;
            }

            if (!setting)
            {
                return;
            }

            var rect = setting.renderArea;
            for (int i = 0; i < _children.Length; i++)
            {
                _children[i].Initialize(rect);
            }
        }

        void clear_distorsion()
        {
            transform.localScale = Vector3.one;
        }

        void set_distorsion()
        {
            if (!setting)
            {
                return;
            }

            var data = setting.data;
            // Example: height 3 and distance 4 normalize to y 0.6, giving a Z scale of about
            // 1.667. scalez keeps this value for update_position.
            var vec = new Vector3(0, data.height, data.distance).normalized;
            Vector3 dst = Vector3.one;
            dst.z = 1 / vec.y; //YZ的换算
            transform.localScale = dst;
            scalez = dst.z;
        }

        public float scalez { get; private set; } = 1;

        public override void Tick(double now)
        {
            if (!setting)
            {
                return;
            }

            update_position();
            if (_children != null)
            {
                var rect = setting.renderArea;
                for (int i = 0; i < _children.Length; i++)
                {
                    _children[i].Tick(rect);
                }
            }
        }

        private void update_position()
        {
            if (!setting)
            {
                return;
            }

            if (mode == PositionMode.Fix)
            {
                return;
            }

            // Converts pixel sizes to units and stretches heights by scalez, then slides the
            // canvas in step with the render area. Example with 100 pixels per unit and scalez 1:
            // a boundary 1000 wide becomes 10 and pixelSize 700 becomes 7. A render area at x 2
            // with width 4 gives factor 2/6, so pos.x = 2 - (1/3) * 3 = 1 and the canvas spans 1
            // to 8. With the render area at x 0 the canvas starts at 0; at x 6 it ends at 10.
            Rect boundary =
                mode == PositionMode.SceneSize ? new Rect(Vector2.zero, setting.sceneSize) : this.boundary;
            float px = 1f / pixelPerUnits;
            boundary.position *= px;
            boundary.size *= px;
            boundary.height *= scalez;
            var rect = setting.renderArea;
            Vector2 size = pixelSize * px;
            size.y *= scalez;
            Vector2 factor = Vector2.zero;
            factor.x = (rect.x - boundary.x) / (boundary.width - rect.width);
            factor.y = (rect.y - boundary.y) / (boundary.height - rect.height);
            Vector2 pos = new Vector2(rect.x - factor.x * (size.x - rect.width),
                rect.y - factor.y * (size.y - rect.height));
            // Clamping keeps the canvas inside the boundary; when the canvas is larger than the
            // boundary, the far-edge checks run last and win.
            if (pos.x < boundary.x) pos.x = boundary.x;
            if (pos.y < boundary.y) pos.y = boundary.y;
            if (pos.x + size.x > boundary.xMax) pos.x = boundary.xMax - size.x;
            if (pos.y + size.y > boundary.yMax) pos.y = boundary.yMax - size.y;
            var dst = transform.position;
            dst.x = pos.x;
            // The vertical screen axis maps to world Z, and Y is left unchanged.
            dst.z = pos.y;
            transform.position = dst;
        }

        public enum PositionMode
        {
            /// <summary>
            /// 不改变
            /// </summary>
            Fix,

            /// <summary>
            /// 与scene大小相同
            /// </summary>
            SceneSize,

            /// <summary>
            /// 与boundary相同
            /// </summary>
            Boundary,
        }
    }
}
