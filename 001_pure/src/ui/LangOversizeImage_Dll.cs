/*
 * SetValue stops any running load and, when the component is active and the key is not empty,
 * starts a coroutine that looks up the key's sprite url, loads it as a scene-lifetime asset, waits
 * until it is done and assigns it to the OversizeImage_Dll. An empty key or an inactive component
 * only stops the load.
 */
using System.Collections;
using pure.assetdb;
using pure.lang;
using pure.utils.debug;
using UnityEngine;
using UnityEngine.EventSystems;

namespace pure.ui
{
    /// <summary>
    /// Shows the localized oversize image of a key on the OversizeImage_Dll of the same object.
    /// </summary>
    [RequireComponent(typeof(OversizeImage_Dll))]
    public abstract class LangOversizeImage_Dll : UIBehaviour
    {
        private Coroutine _proc;

        public void SetValue(string val)
        {
            if (_proc != null)
                StopCoroutine(_proc);
            _proc = isActiveAndEnabled && !string.IsNullOrEmpty(val) ? StartCoroutine(load_process(val)) : null;
        }

        private IEnumerator load_process(string key)
        {
            if (!XLang.FindSprite(key, out var url))
            {
                GlobalLogger.Error($"{name}.iconId {key} lost");
                yield break;
            }

            var loader = AssetUtils.Load<ScriptableObject>(url, AssetLife.SceneLife);
            while (!loader.isDone)
                yield return null;
            // If the asset is not an OversizeSprite_Dll, the as cast gives null and sprites is set
            // to null.
            GetComponent<OversizeImage_Dll>().sprites = loader.asset as OversizeSprite_Dll;
            _proc = null;
        }
    }
}
