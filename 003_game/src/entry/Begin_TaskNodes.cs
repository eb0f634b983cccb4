/*
 * Holds the startup leaf tasks that InitSystem combines. BindWrap runs a full BindRunner pass
 * within a single step. ShowLogo places the logo prefab on the Top layer, keeps it in the shared
 * entity, and waits for its animation or a fixed delay. HideLogo later destroys that stored logo.
 * InitScreen reads the frame rate and window size from NativeManager.configInfo and applies them.
 */
using pure.assetdb;
using pure.utils.animation;
using pure.utils.json;
using pure.utils.task;
using System.Collections;
using UnityEngine;

namespace game.entry
{
    class BeginTask_BindWrap : GameTask
    {
        protected override IEnumerator Run()
        {
            for (IEnumerator e = this.bind(); e.MoveNext();)
                yield return null;
        }

        private const BindMethod bindMethod = BindMethod.All;
        private const bool async = false;

        private System.Collections.IEnumerator bind()
        {
            // Binding completes synchronously before the enumerator ends.
            new BindRunner(bindMethod).Bind();
            yield break;
        }
    }

    //
    // 1. 创建带旋转logo的panel
    // 2. 显示panel开始动画, 结束后销毁panel
    //
    abstract class BeginTask : GameTask { }
    class BeginTask_ShowLogo : BeginTask
    {
        protected override IEnumerator Run()
        {
            var asset = new PreloadAsset();
            for (var e = asset.Read(prefab); e.MoveNext();)
                yield return null;

            // With no instance nothing is stored, so HideLogo finds no logo to destroy.
            if (!asset.instance)
            {
                asset.Destroy();
                yield break;
            }
            // Stored on the shared entity so the separate HideLogo task can destroy it.
            GameTask.entity.startLogo = asset;

            var layer = mediator.CanvasManager.uiGroup.GetLayerByName("Top");
            var logo = asset.instance;
            logo.transform.SetParent(layer.transform, false);
            pure.utils.memory.GameObjectUtils.SetActive(logo, true);

            var anim = logo.GetComponent<Animation>();
            if (anim)
            {
                for (var e = anim.PlayProcess(PlayMode.StopAll); e.MoveNext();)
                    yield return null;
            }
            else
            {
                // Without an Animation component the logo stays up for duration seconds instead.
                for (var e = CoroutineTask.Delay(duration); e.MoveNext();)
                    yield return null;
            }
            this.isDone = true;
        }

        private const string prefab = "Assets/Res/Prelogin/Panel_SP/EnterLogo.prefab";
        private const float duration = 2.5f;
    }
    class BeginTask_HideLogo : BeginTask
    {
        protected override IEnumerator Run()
        {
            // Waits one frame before destroying the logo.
            yield return null;
            if (GameTask.entity.startLogo != null)
            {
                GameTask.entity.startLogo.Destroy();
                GameTask.entity.startLogo = null;
            }
            this.isDone = true;
        }
    }

    class BeginTask_InitScreen : GameTask
    {
        protected override IEnumerator Run()
        {
            var jo = pure.native.NativeManager.configInfo;
            set_framerate(jo);
            for (IEnumerator e = set_resolution(jo); e.MoveNext();)
            {
                yield return null;
            }
            yield return null;
        }

        private static void set_framerate(JsonNode jo)
        {
            // Defaults to 30 fps when the config has no FrameRate.
            int fps = 30;
            if (jo.ContainsKey("FrameRate"))
            {
                fps = (int)jo["FrameRate"];
            }
            UnityEngine.Application.targetFrameRate = fps;
        }

        private static IEnumerator set_resolution(JsonNode jo)
        {
            int w = 1280, h = 720;
            if (jo.ContainsKey("ScreenWidth"))
            {
                w = (int)jo["ScreenWidth"];
            }
            if (jo.ContainsKey("ScreenHeight"))
            {
                h = (int)jo["ScreenHeight"];
            }
            // A configured width below 320 leaves the resolution unchanged.
            if (w < 320)
            {
                yield break;
            }

            Resolution res = Screen.currentResolution;
            float aspect = res.width / (float)res.height;

            // Fits the configured minimum to the display's aspect ratio. It tries width w first,
            // and if the resulting height falls below h, it uses height h with the width scaled
            // up. Example: a 2400x1080 display gives aspect 2.22, so 1280 wide would be 576 high,
            // which is under 720, and 1600x720 is used.
            int screenW = w;
            int screenH = (int)(w / aspect);
            if (screenH < h)
            {
                screenH = h;
                screenW = (int)(h * aspect);
            }

            // Sets a windowed mode, not fullscreen.
            Screen.SetResolution(screenW, screenH, false);

            float start = Time.time;
            // Waits until the new width takes effect, giving up after 10 seconds.
            while (Screen.width != screenW)
            {
                if (Time.time - start > 10)
                {
                    break;
                }
                yield return null;
            }
            yield return null;
        }
    }
}
