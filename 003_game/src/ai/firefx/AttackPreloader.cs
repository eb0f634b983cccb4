/*
 * Gathers the animation ids used by an attack's fire-effect trees and asks every AnimPreloader_Dll
 * under the entity to preload them. Load creates the preload coroutine and registers the object
 * with EntityManager.mainThread, whose ticks drive ITicker.Tick; once the coroutine ends, Tick
 * unregisters the object and sets isDone. Read does the same gathering at once and sets isDone
 * without waiting for the loaders. A static set of tree source files is shared by all instances
 * and emptied through EntityManager.ClearCallback, so each tree file contributes its animations
 * only once.
 */
using System.Collections;
using System.Collections.Generic;
using game.ai.entity;
using game.ai.machine.vo;
using game.manager;
using game.mono.animator;
using pure.behavior;
using pure.database.tree;
using pure.ticker;
using pure.utils.animation;
using pure.utils.memory;
using pure.utils.task;
using UnityEngine;

namespace game.ai.firefx
{
    public class AttackPreloader : ITicker
    {
        /// <summary>
        /// Source files of fire-effect trees whose animations were already requested, shared across
        /// every instance and entity until EntityManager.ClearCallback empties it.
        /// </summary>
        private static HashSet<string>           preloadedSkill;
        private        IModelEntity              _entity;
        private        IEnumerator               _process;
        private        AttackVO                  _vo;

        static AttackPreloader()
        {
            preloadedSkill = new HashSet<string>();
            EntityManager.ClearCallback += preloadedSkill.Clear;
        }
        public AttackPreloader(IModelEntity entity, AttackVO vo)
        {
            _entity          = entity;
            _vo              = vo;
        }

        public AttackPreloader Load()
        {
            // An iterator body runs nothing until MoveNext is first called, so the actual
            // preloading starts on the first main-thread Tick, not inside Load.
            _process = preload();
            EntityManager.mainThread.Add(this);
            return this;
        }

        public void Read()
        {
            using (RecycleSetVO<int> animIds = default)
            using (RecycleListVO<ICoTask> loaderList = default)
            {
                var animlock = animIds.hashSet;
                var loaderlock = loaderList.list;
                var preloaders = _entity.GetComponentsInChildren<AnimPreloader_Dll>();
                // With no preloader components the method returns before touching preloadedSkill,
                // so the tree files stay unmarked and a later entity that has preloaders can still
                // load them.
                if (preloaders.Count == 0)
                {
                    isDone = true;
                    return;
                }

                var fxlist = _vo.fxlist;
                for (int i = 0; i < fxlist.Count; i++)
                {
                    var fftree = fxlist[i];
                    // A tree file already seen by any instance is skipped; e.g. two attacks
                    // sharing one tree file gather its animations only the first time.
                    if(preloadedSkill.Contains(fftree.sourceFile)) continue;
                    preloadedSkill.Add(fftree.sourceFile);

                    // Walks the tree nodes with iter_tree, adding matching animation ids into
                    // animlock; the hash set merges ids repeated across trees.
                    fftree.Foreach(iter_tree, animlock, true);
                }
                for (int i = 0; i < preloaders.Count; i++)
                {
                    AnimPreloader_Dll preloader = preloaders[i];
                    foreach (int animIndex in animlock)
                    {
                        var loader = preloader.Preload(animIndex);
                        if (loader != null)
                        {
                            loaderlock.Add(loader);
                        }
                    }
                }

                isDone = true;
            }
        }
        /// <summary>
        /// Only animation nodes that drive the entity's own animator count: a Play action adds its
        /// anim id, and any other action adds its parameter id only when that parameter is a
        /// trigger.
        /// </summary>
        private static void iter_tree(BehaviorTree<FireFxInput, FireFxOutput> node, ICollection<int> anims)
        {
            if (node is FireFxAct_Animation animation)
            {
                if (animation.animTarget != AnimatorTarget.Self)
                {
                    return;
                }

                if (animation.actionType == AnimatorActionType.Play)
                {
                    anims.Add(animation.anim);
                }
                else if (animation.paramType == AnimatorControllerParameterType.Trigger)
                {
                    anims.Add(animation.paramName);
                }

            }
        }

        private IEnumerator preload()
        {
            using (RecycleSetVO<int> animIds = default)
            using (RecycleListVO<ICoTask> loaderList = default)
            {
                var animlock = animIds.hashSet;
                var loaderlock = loaderList.list;
                var preloaders = _entity.GetComponentsInChildren<AnimPreloader_Dll>();
                if (preloaders.Count == 0)
                {
                    yield break;
                }

                var fxlist = _vo.fxlist;
                for (int i = 0; i < fxlist.Count; i++)
                {
                    var fftree = fxlist[i];
                    if(preloadedSkill.Contains(fftree.sourceFile)) continue;
                    preloadedSkill.Add(fftree.sourceFile);

                    fftree.Foreach(iter_tree, animlock, true);
                }

                for (int i = 0; i < preloaders.Count; i++)
                {
                    AnimPreloader_Dll preloader = preloaders[i];
                    foreach (int animIndex in animlock)
                    {
                        var loader = preloader.Preload(animIndex);
                        if (loader != null)
                        {
                            loaderlock.Add(loader);
                        }
                    }
                }

                // Polls the loader tasks once per tick and yields until every one reports isDone;
                // with an empty list the first pass ends the loop at once.
                while (true)
                {
                    bool done = true;
                    for (int i = 0; i < loaderlock.Count; i++)
                    {
                        if (!loaderlock[i].isDone)
                        {
                            done = false;
                            break;
                        }
                    }

                    if (done) break;
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Each tick advances the coroutine one step; when MoveNext returns false the ticker drops
        /// this object and isDone becomes true, and the null check keeps any later call from
        /// stepping it again.
        /// </summary>
        void ITicker.Tick(double now)
        {
            if (_process!=null &&!_process.MoveNext())
            {
                _process = null;
                EntityManager.mainThread.Remove(this);
                isDone = true;
            }
        }

        public bool isDone { get; private set; } = false;
    }
}
