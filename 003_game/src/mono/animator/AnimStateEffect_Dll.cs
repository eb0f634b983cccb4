/*
 * Spawns or attaches an effect prefab when the animator state is entered. In body mode it hands
 * the prefab to the child FbxBone_Dll named boneName and clears it on exit. Otherwise it gets an
 * instance through prefab.Get, places it at the animator's position and plays it for duetime
 * through FxBulletPrefab_Dll.
 */
using pure.scene.asset;
using pure.utils.debug;
using pure.utils.memory;
using UnityEngine;

namespace game.mono.animator
{
    public abstract class AnimStateEffect_Dll : StateMachineBehaviour
    {
        public float duetime = 1;
        public GameObject prefab;
        public string boneName;
        private FbxBone_Dll _bone;
        public bool attachToBody;
        private bool _running;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (!prefab) return;
            // _running makes repeated enters without an exit do nothing.
            if (_running)
                return;
            _running = true;
            if (attachToBody)
            {
                using (var boneScope = new RecycleListVO<FbxBone_Dll>())
                {
                    var bones = boneScope.list;
                    animator.GetComponentsInChildren(bones);
                    // Takes the first bone whose name matches; if none matches, nothing is
                    // attached.
                    for (var i = 0; i < bones.Count; i++)
                    {
                        if (bones[i].name == boneName)
                        {
                            _bone = bones[i];
                            break;
                        }
                    }
                    if (_bone)
                    {
                        _bone.prefab = prefab;
                    }
                }
            }
            else
            {
                var go = prefab.Get(LifeMode.SceneLife);
                var fxp = go.GetComponent<FxBulletPrefab_Dll>();
                if (fxp)
                {
                    go.transform.position = animator.transform.position;
                    go.SetActive(true);
                    fxp.Play(duetime);
                }
                else
                {
                    // An instance without FxBulletPrefab_Dll is handed back with Back, and an
                    // error is logged.
                    go.Back();
                    GlobalLogger.Error($"{go} has no FxBulletPrefab_Dll");
                }
            }
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (_bone)
            {
                _bone.prefab = null;
            }
            _bone = null;
            // Clearing _running lets the next enter spawn again.
            _running = false;
        }
    }
}
