/*
 * Runs a scene's start-up behaviour tree once a followed entity exists. StartAction builds the
 * tree from action and registers a Runner with the main-thread scene ticker. On each tick the
 * Runner waits until SceneCenter.followTarget is an IModelEntity, then creates the tree runner,
 * binds that entity and enters it. It then ticks the tree every frame and unregisters itself once
 * the tree reports Done.
 */
using System.Collections.Generic;
using game.ai.entity;
using game.ai.scenetree;
using game.manager;
using game.mono.ai;
using game.mono.data.npc;
using game.mono.isometric;
using pure.refactor;
using pure.scene;
using pure.ticker;
using pure.utils.events;
using pure.utils.memory;
using UnityEngine;

namespace game.mono.mono
{
    public abstract class SceneStarter_Dll : MonoBehaviour
    {
        [PropertyDescriptor("初始化行为树")]
        public SceneActData_Dll action;

        [HideInInspector]
        public AwakableMono[] awakeList = { };

        /// <summary>
        /// 是否已经执行完毕
        /// </summary>
        public bool done { get; private set; }

        [HideInInspector]
        public NpcInstance_Dll[] npcs = new NpcInstance_Dll[0];

        [HideInInspector]
        public IsoCanvas_Dll[] canvasList = new IsoCanvas_Dll[0];

        [HideInInspector]
        public GameObject[] pooling = new GameObject[0];

        [PropertyDescriptor("对象池尺寸")]
        public int poolSize = 1;

        /// <summary>
        /// Does nothing when action is unset or yields no tree. Each call registers a separate
        /// Runner, so calling it twice runs the tree twice.
        /// </summary>
        public void StartAction()
        {
            if (action)
            {
                SceneActRoot tree = action.GetControl();
                if (tree == null)
                {
                    return;
                }

                GameTicker.mainThreadSceneLife.Add(new Runner(tree));
            }
        }

        /// <summary>
        /// 建议分帧执行scene的开图加载，里面做了很多小事，不然就会有小卡顿 
        /// </summary>
        class Runner : ITicker
        {
            readonly SceneActRoot _source;
            SceneActRunner_Normal _tree;

            public Runner(SceneActRoot source)
            {
                this._source = source;
            }

            void ITicker.Tick(double now)
            {
                if (SceneCenter.followTarget is IModelEntity target == false)
                {
                    return;
                }

                // The tree runner is built here rather than in the constructor, so SetEntity gets
                // the entity present on the first usable tick. Enter runs once because _tree stays
                // set.
                if (_tree == null)
                {
                    _tree = new SceneActRunner_Normal(_source);
                    _tree.SetEntity(target);
                    _tree.Enter();
                }

                _tree.Tick(now);
                if (_tree.Done)
                {
                    GameTicker.mainThreadSceneLife.Remove(this);
                }
            }
        }
    }
}
