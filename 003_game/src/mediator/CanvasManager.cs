/*
 * Keeps static references to the canvas layer groups, the UI camera, the UI root rect and a shared
 * UI audio source. Init runs once: it builds one LayerGroup per canvas in the setting, picks out
 * the scene, UI and space groups by name, and takes uiCamera and uiRoot from the UI group.
 * UpdateLayer turns non-scene layers on or off around a blocking layer. PlaySound routes clips
 * through the shared source, and the TryWorldToUI overloads choose the cameras before handing the
 * conversion to VectorMath.
 */
using game.ui;
using pure.ui;
using UnityEngine;
using UnityEngine.UI;
using pure.utils.mathTools;

namespace game.mediator {
    public static class CanvasManager {
        private static Layer s_debug_layer;

        public static AudioSource uiAudioSource { get; private set; }
        public static Layer debugUILayer {
            get => CanvasManager.s_debug_layer;
            set {
                s_debug_layer = value;
                // Setting a layer also points uiRoot at its rect and takes the audio source from
                // that rect; a null layer clears uiRoot but keeps the previous audio source.
                uiRoot = value?.rect;
                if (uiRoot != null) uiAudioSource = uiRoot.GetComponent<AudioSource>();
            }
        }
        private static LayerGroup[] groups;

        public static LayerGroup sceneGroup   { get; private set; }
        public static LayerGroup uiGroup      { get; private set; }
        public static LayerGroup spaceGroup   { get; private set; }
        public static Camera     uiCamera     { get; private set; }
        public static RectTransform uiRoot      { get; private set; }
        public static bool       inited       { get; private set; }

        public static void Init(LayerSetting_Dll setting) {
            // inited is set before any work, so a later call returns at once even with a different
            // setting.
            if (inited) return;
            inited = true;
            groups = new LayerGroup[setting.canvas.Length];

            // An audio source already found through debugUILayer takes priority over the one on
            // the setting.
            if (!uiAudioSource) uiAudioSource = setting.GetComponent<AudioSource>();
            for (var i = 0; i < groups.Length; i++) {
                var c = setting.canvas[i];
                // The third argument grows by 2^24 per index: 16777216 for canvas 0 and 33554432
                // for canvas 1.
                groups[i] = new LayerGroup(i, c.transform, (i + 1) * (1 << 24), c.name == "Group_Scene");
                switch (groups[i].name) {
                    case "Group_Scene":
                        sceneGroup = groups[i];
                        break;
                    case "Group_UI":
                        uiGroup = groups[i];
                        break;
                    case "Group_Space":
                        spaceGroup = groups[i];
                        break;
                }
            }

            // Requires a canvas named Group_UI; without one, uiGroup is still null here and this
            // line throws.
            uiCamera = uiGroup.camera;
            uiRoot = uiGroup.rect;
        }

        public static void UpdateLayer(Layer blocker) {
            if (groups == null) return;
            // With no blocker everything is enabled. Otherwise layers stay disabled until the
            // blocker is reached, and the blocker and every later layer, across groups, are
            // enabled; for children a, b, c with blocker b, a is off and b and c are on.
            var enable = blocker == null;
            for (int i = 0, c = groups.Length; i < c; i++) {
                var group = groups[i];
                if (group.isSceneUI) continue;
                for (int k = 0, size = group.numChildren; k < size; k++) {
                    var child = group.GetChildAt(k);
                    if (child == blocker) enable = true;
                    if (child == null) {
                        pure.utils.debug.GlobalLogger.Error($"{k} at {group.name} lost");
                        continue;
                    }
                    child.enabled = enable;
                }

                group.enabled = enable;
            }
        }

        public static void PlaySound(AudioSource src) {
            if (!src || !src.clip) return;
            // When a shared UI source exists, the clip plays there instead of on src.
            if (uiAudioSource) {
                uiAudioSource.clip = src.clip;
                uiAudioSource.Play();
                return;
            }
            
            src.Play();
        }

        public static bool TryWorldToUI(Vector3 postion, Camera worldCam, Layer layer, out Vector2 anchor) {
            if (!layer.camera) return VectorMath.TryWorldToUI(postion, worldCam, layer.rect, out anchor);
            return VectorMath.TryWorldToUI(postion, worldCam, layer.rect, layer.camera, out anchor);
        }

        public static bool TryWorldToUI(Vector3 postion, Layer layer, out Vector2 anchor) {
            if (!layer.camera) return TryWorldToUI(postion, layer.rect, out anchor);
            return TryWorldToUI(postion, layer.rect, layer.camera, out anchor);
        }

        public static bool TryWorldToUI(Vector3 position, RectTransform rect, out Vector2 anchor) {
            // Falls back to Camera.main when SceneCenter has no live main camera.
            var sceneCam = manager.SceneCenter.mainCamera ? manager.SceneCenter.mainCamera : Camera.main;
            return VectorMath.TryWorldToUI(position, sceneCam, rect, out anchor);
        }

        public static bool TryWorldToUI(Vector3 position, RectTransform rect, Camera uiCam, out Vector2 anchor) {
            var sceneCam = manager.SceneCenter.mainCamera ? manager.SceneCenter.mainCamera : Camera.main;
            return VectorMath.TryWorldToUI(position, sceneCam, rect, uiCam, out anchor);
        }
    }
}
