/*
 * OnEnable builds the map, a pixel buffer filled with fog and its texture, and makes this instance
 * the target of the static entry points. Explore runs the calculator on the map, clears fog in a
 * disc around the explorer, and uploads the texture again only when a pixel changed.
 */
using game.mono.fow.calc;
using game.mono.fow.core;
using UnityEngine;

namespace game.mono.fow {
    /// <summary>
    /// The scene's fog of war: a width by height grid of cells deltaX wide from the world origin.
    /// Explored cells stay cleared in the fog texture, which RenderMinimap copies out.
    /// </summary>
    public abstract class FowEffect_Dll : MonoBehaviour {
        public int width = 128;
        public int height = 128;
        public float deltaX = 1;
        public Color fogColor = Color.black;

        /// <summary>
        /// The instance enabled last wins; disabling a different instance leaves this field as it
        /// is.
        /// </summary>
        private static FowEffect_Dll s_current;
        private FowMap _map;
        private readonly MaskCalcluatorBase _calculator = new FOVSimple();
        private Texture2D _texture;
        /// <summary>
        /// CPU copy of the texture, indexed y * width + x; explore edits it and then uploads the
        /// whole buffer.
        /// </summary>
        private Color[] _pixels;

        protected virtual void OnEnable() {
            _map = new FowMap(width, height, deltaX);
            _pixels = new Color[width * height];
            for (var i = 0; i < _pixels.Length; i++) _pixels[i] = fogColor;
            _texture = new Texture2D(width, height, TextureFormat.ARGB32, false) {name = "__FOW_TEXTURE__"};
            _texture.SetPixels(_pixels);
            _texture.Apply();
            s_current = this;
        }

        /// <summary>
        /// Re-enabling builds a new map and full fog, so explored cells don't survive a disable.
        /// </summary>
        protected virtual void OnDisable() {
            if (s_current == this) s_current = null;
            _calculator.Release();
            if (_texture) Destroy(_texture);
        }

        public static FowMapPos WorldPositionToFOW(Vector3 pos) {
            // With no active instance the scale falls back to 1; with invDeltaX 2, x = 2.7 gives
            // 5.4, which truncates to cell 5.
            var inv = s_current ? s_current._map.invDeltaX : 1;
            return new FowMapPos((int) (pos.x * inv), (int) (pos.z * inv));
        }

        public static void Explore(FowFieldData data) {
            if (s_current) s_current.explore(data);
        }

        public static void ReleaseFOWFieldData(FowFieldData data) {
            // Explore keeps no field between calls, so there is nothing held to release.
        }

        public static void RenderMinimap(RenderTexture target) {
            if (s_current && target) Graphics.Blit(s_current._texture, target);
        }

        private void explore(FowFieldData data) {
            _calculator.Calculate(data, _map);
            var c = WorldPositionToFOW(data.position);
            // Radius in cells, rounded up: 3.2 units at invDeltaX 1 gives 4.
            var r = Mathf.CeilToInt(data.radius * _map.invDeltaX);
            var changed = false;
            // The bounds are clamped to the grid: c.x = 2 with r = 4 scans x from 0 to 6.
            for (var y = Mathf.Max(c.y - r, 0); y <= Mathf.Min(c.y + r, height - 1); y++)
            for (var x = Mathf.Max(c.x - r, 0); x <= Mathf.Min(c.x + r, width - 1); x++) {
                var i = y * width + x;
                // Skips cells outside the disc, cells the map marks invisible, and cells already
                // clear, so only real clears set changed.
                if ((x - c.x) * (x - c.x) + (y - c.y) * (y - c.y) > r * r || _map.IsInvisible(x, y) || _pixels[i].a == 0) continue;
                _pixels[i] = Color.clear;
                changed = true;
            }
            if (!changed) return;
            _texture.SetPixels(_pixels);
            _texture.Apply();
        }
    }
}
