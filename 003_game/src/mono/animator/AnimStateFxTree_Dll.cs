/*
 * Runs an effect tree file when the animator state is entered. A temporary RunnerMono is added to
 * the animator's object. Its coroutine loads the tree and wraps the object in an AnimEntity. It
 * then ticks an FxFireRunner once per frame with the current game time until the runner reports
 * Done, disposes the runner and removes the component.
 */
using System.Collections;
using pure.assetdb;
using pure.refactor;
using UnityEngine;

namespace game.mono.animator
{
    public abstract class AnimStateFxTree_Dll : StateMachineBehaviour
    {
        [Asset(".tree", "树文件")]public string fxTree;
        private bool _running;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Repeated enters are ignored until exit; a tree already started keeps running after
            // exit, because exit only resets the flag.
            if (_running)
                return;
            _running = true;
            animator.gameObject.AddComponent<RunnerMono>().Play(fxTree, animator);
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateExit(animator, stateInfo, layerIndex);
            _running = false;
        }

        /// <summary>
        /// A minimal entity that gives the fire runner the object's position, its name and a
        /// renderer built from the animator.
        /// </summary>
        class AnimEntity : game.ai.entity.NativeEntity
        {
            internal AnimEntity(GameObject go, Animator a)
            {
                Attach(new game.ai.entity.SingleRenderer(go, a));
                MoveTo(go.transform.position);
                name = go.name;
            }
        }

        class RunnerMono : MonoBehaviour
        {
            internal void Play(string fx, Animator a)
            {
                StartCoroutine(DoPlay(fx, a));
            }

            private IEnumerator DoPlay(string tree, Animator a)
            {
                // If the tree cannot be found, the runner component is destroyed at once.
                if (TreeFileUtils.TryGet(tree, out game.ai.firefx.FireFxRoot root))
                {
                    var model = new AnimEntity(gameObject, a);
                    var runner = new game.ai.firefx.FxFireRunner(model, root);

                    model.time = pure.ticker.GameTicker.GetTime();
                    while (true)
                    {
                        model.time = pure.ticker.GameTicker.GetTime();
                        runner.Tick(model.time.time);
                        if (runner.Done)
                        {
                            runner.Dispose();
                            break;
                        }
                        yield return null;
                    }
                }
                Destroy(this);
            }
        }
    }
}
