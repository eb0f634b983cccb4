/*
 * Instantiates the preload panel that later serves as the rotation progress bar, parents it to the
 * Top UI layer and plays its show animation. If the prefab yields no instance, ctx.asset stays
 * null and GetLuaBar returns LoginBar_None.
 */
using game.ui;
using pure.assetdb;
using pure.utils.memory;
using System.Collections;

namespace game.entry
{
    class AppRotate_ShowBar : AppRotateTask
    {
        protected override IEnumerator Run()
        {
            var asset = new PreloadAsset();
            {
                for (IEnumerator e = asset.Read("Assets/Res/Prelogin/Panel_SP/PreloadPanel.prefab"); e.MoveNext();)
                {
                    yield return e.Current;
                }
            }
            if (!asset.instance)
            {
                asset.Destroy();
                yield break;
            }
            this.ctx.asset = asset;

            Layer layer = mediator.CanvasManager.uiGroup.GetLayerByName("Top");
            UnityEngine.GameObject go = asset.instance;
            go.name = "version_rotate_bar";
            // Passing false keeps the panel's local layout instead of preserving its world
            // position.
            go.transform.SetParent(layer.transform, false);
            GameObjectUtils.SetActive(go, true);

            var anim = go.GetComponent<UIAnimation_Dll>();
            if (anim)
            {
                for (IEnumerator e = anim.Play(UIAnimation_Dll.Mode.Show); e.MoveNext();)
                {
                    yield return null;
                }
            }
        }
    }
}
