/*
 * Merges the lightmaps of every active LightmapBake_Dll into one LightmapSettings array and points
 * each recorded renderer at its texture's new index. Awake first turns each LightInfo's local
 * index into a texture from the component's own array. UpdateLightmapSetting then schedules the
 * merge, which runs one frame after the first request.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using pure.utils.debug;
using pure.utils.memory;
using pure.utils.task;

using UnityEngine;

namespace pure.scene
{
    public abstract class LightmapBake_Dll : MonoBehaviour
    {
        [UnityEngine.SerializeField]
        private Texture2D[] _lightmaps;

        /// <summary>
        /// Non-null while a merge is pending, so repeated requests before it runs collapse into
        /// one; it is cleared in finally, so an exception does not block later updates.
        /// </summary>
        private static CoroutineTask delay;

        public static void UpdateLightmapSetting()
        {
            if (delay == null)
                delay = CoroutineTask.StartCoroutine(do_update());
        }

        static IEnumerator do_update()
        {
            yield return null;
            using (RecycleListVO<Texture2D> vo = default)
            {
                var list = vo.list;
                try
                {
                    var belongs = UnityEngine.Object.FindObjectsOfType<LightmapBake_Dll>();
                    for (int i = 0; i < belongs.Length; i++)
                    {
                        var item = belongs[i];
                        // Textures are merged in find order without duplicates: instances holding
                        // [a, b] and [b, c] give [a, b, c].
                        foreach (var lm in item._lightmaps)
                        {
                            if (!list.Contains(lm))
                            {
                                list.Add(lm);
                            }
                        }
                    }
                    var lmData = new LightmapData[list.Count];
                    for (int i = 0; i < lmData.Length; i++)
                    {
                        lmData[i] = new LightmapData()
                        {
                            lightmapColor = list[i],
                        };
                    }

                    LightmapSettings.lightmaps = lmData;

                    // Renderers are updated after LightmapSettings is replaced, so their indices
                    // match the merged array; in the example, a renderer of the second instance
                    // that used c at local index 1 now gets 2.
                    for (int i = 0; i < belongs.Length; i++)
                    {
                        belongs[i].UpdateLightInfo(list);
                    }
                }
                catch (Exception ex)
                {
                    GlobalLogger.Error(ex);
                }
                finally
                {
                    delay = null;
                }
            }
        }

        public int numLightmaps
        {
            get
            {
                if (_lightmaps == null) return 0;
                return _lightmaps.Length;
            }
        }

        [SerializeField]
        private LightInfo[] _lightInfos = new LightInfo[0];

        [Serializable]
        public class LightInfo
        {
            public int lightmapIndex;
            public Vector4 lightmapScaleOffset;
            public MeshRenderer renderer;

            /// <summary>
            /// Set in Awake from lightmapIndex; an index outside the component's array leaves it
            /// unset.
            /// </summary>
            [NonSerialized]
            private Texture2D _lightmap;

            internal void ApplyRenderer()
            {
                if (renderer)
                {
                    renderer.lightmapIndex = lightmapIndex;
                }
            }

            internal void SetLight(Texture2D[] lm)
            {
                if (lightmapIndex >= 0 && lightmapIndex < lm.Length)
                {
                    _lightmap = lm[lightmapIndex];
                }
            }

            /// <summary>
            /// Looks up the texture rather than reusing the stored index, because merging renumbers
            /// lightmaps; a texture not in the list makes IndexOf return -1.
            /// </summary>
            internal void Update(List<Texture2D> lightmaps)
            {
                if (renderer)
                {
                    renderer.lightmapIndex = lightmaps.IndexOf(_lightmap);
                }
            }
        }

        public void Awake()
        {
            if (_lightInfos != null)
            {
                for (int i = 0; i < _lightInfos.Length; i++)
                {
                    _lightInfos[i].SetLight(_lightmaps);
                }
            }
        }

        private void UpdateLightInfo(List<Texture2D> lightmaps)
        {
            for (int i = 0; i < _lightInfos.Length; i++)
            {
                _lightInfos[i].Update(lightmaps);
            }
        }
    }

}
