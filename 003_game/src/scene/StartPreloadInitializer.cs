/*
 * Coroutine that prepares a scene once `SceneCenter.root` exists. It pre-instantiates pool
 * prefabs, waits for the follow target and camera controller when needed, and calls `OnSceneStart`
 * on each awaker. The scene's start action runs last. Which parts run is chosen by the
 * `SceneStartContent` flags. `progress` reports the fraction of pool prefabs plus awakers handled,
 * and one counter spread over both loops decides when to yield a frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using pure.utils.memory;
using game.mono.interfaces;
using pure.utils.debug;
using game.ai.entity;
using game.manager;

namespace game.scene
{
    public class StartPreloadInitializer
    {
        /// <summary>
        /// Example of the yield test: `progress_check++ &gt; step` first passes on the 22nd item
        /// with `step` 20, so the coroutine yields every `step` + 2 items; the counter carries over
        /// from the pooling loop into the awaker loop.
        /// </summary>
        public int step = 20;
        public float progress { get; private set; }
        public IEnumerator Start(mono.mono.SceneStartContent content)
        {
            progress = 0;
            // Unity's bool check keeps waiting while the root is missing or destroyed.
            while (!SceneCenter.root)
                yield return null;
            mono.mono.SceneStarter_Dll starter = SceneCenter.root.GetComponent<mono.mono.SceneStarter_Dll>();

            bool requireCamera = false;
            bool requireHost = false;
            List<IAwaker> awake_list = new List<IAwaker>();
            // `total` counts pool prefabs plus awakers, in the order `awakeList`, then npcs, then
            // `canvasList`; it is the denominator of every progress value.
            int total = 0;

            if ((content & mono.mono.SceneStartContent.Pooling) != 0)
            {
                total += starter.pooling.Length;
            }
            if ((content & mono.mono.SceneStartContent.AwakeMono) != 0)
            {
                awake_list.AddRange(starter.awakeList);
            }
            if ((content & mono.mono.SceneStartContent.Npc) != 0)
            {
                requireHost = true;
                awake_list.AddRange(starter.npcs);
            }
            if ((content & mono.mono.SceneStartContent.Layer) != 0)
            {
                awake_list.AddRange(starter.canvasList);
                requireCamera = true;
                requireHost = true;
            }
            total += awake_list.Count;
            int progress_check = 0;
            int process_count = 0;

            if ((content & mono.mono.SceneStartContent.Pooling) != 0)
            {
                GameObject[] list = starter.pooling;
                // The pool size is clamped to 1..3; for example, `poolSize` 0 gives 1 and 5 gives
                // 3.
                int size = Mathf.Max(1, Mathf.Min(3, starter.poolSize));
                for (int i = 0; i < list.Length; ++i)
                {
                    process_count++;
                    // A missing prefab is logged but still counted, so progress still reaches the
                    // total.
                    if (list[i])
                        GameObjectPool.PreInstantiate(list[i], LifeMode.SceneLife, size);
                    else
                        GlobalLogger.Error(string.Format("{0} pooling list lost at {1}", starter.name, i));
                    if (progress_check++ > step)
                    {
                        progress_check = 0;
                        progress = process_count * 1f / total;
                        yield return null;
                    }
                }
            }

            // The Npc and Layer flags require a follow target, and Layer also requires the camera.
            // The target is awaited first because the camera is moved to it.
            if (requireHost)
            {
                while (SceneCenter.followTarget == null)
                    yield return null;
            }
            if (requireCamera)
            {
                while (SceneCenter.camCtrl == null)
                    yield return null;
                SceneCenter.camCtrl.MoveTo(SceneCenter.followTarget);
            }
            for (int i = 0; i < awake_list.Count; ++i)
            {
                IAwaker awake = awake_list[i];
                if (awake == null)
                    GlobalLogger.Error(string.Format("{0} awake object lost at {1}", starter.name, i));
                else
                    awake.OnSceneStart();
                process_count++;
                if (progress_check++ > step)
                {
                    progress_check = 0;
                    progress = process_count * 1f / total;
                    yield return null;
                }
            }
            // When there is nothing to process, `total` is 0 and progress is set straight to 1,
            // avoiding a division by zero.
            progress = total > 0 ? process_count * 1f / total : 1f;
            yield return null;
            // The start action runs one frame after progress is final.
            if ((content & mono.mono.SceneStartContent.Action) != 0)
            {
                starter.StartAction();
            }
        }

    }
}
