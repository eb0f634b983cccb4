/*
 * Represents one loaded scene as a complex entity. It holds the scene's source data and load
 * paths, a typed event channel, the asset bundles it owns and a link to the scene it replaced.
 * InitData must run first. It fills loadData from the ISceneData, hands the named state machine to
 * the runtime controller and registers the entity with the scene ticker. On each tick, the
 * ticker's Tick refreshes time before the base tick runs. Machine acts raise SceneEventType events
 * through Invoke to listeners added with AddListener. Disposal removes the entity from the ticker
 * and drops every listener.
 */
using System;
using System.Collections.Generic;
using game.mono.mono;
using pure.assetdb;
using pure.database.tree;
using pure.lua;
using pure.stateMachine.core;
using pure.ticker;
using pure.utils.events;
using UnityEngine.SceneManagement;
using XLua;
using Object = UnityEngine.Object;

namespace game.scene
{
    public class SceneEntity : ComplexEntity
    {
        /// <summary>
        /// The entity that was SceneManager.current when this one was created; null for the first
        /// scene.
        /// </summary>
        public SceneEntity previous {get; private set;}
        public readonly SceneLoadData loadData = new SceneLoadData();
        private readonly SimpleEvent<SceneEventType> _eventHandle = new SimpleEvent<SceneEventType>();

        internal bool outputPrint;

        public SceneStartContent startedContent;
        public bool runing;
        public Scene scene { get; internal set; }

        /// <summary>
        /// Reads _sceneData, so it throws NullReferenceException until InitData has run.
        /// </summary>
        public int sceneType => _sceneData.sceneType;
        public int placeId { get; private set; }

        private ISceneData _sceneData;
        /// <summary>
        /// Sets the load data before the state machine source. Throws if the machine is unknown or
        /// the scene file is empty.
        /// </summary>
        public void InitData(ISceneData data,SceneEntity prev)
        {
            placeId = data.placeId;
            _sceneData = data;
            previous = prev;
            var machine = _sceneData.machine;
            if (!MachineFileUtils.TryGet(machine,out var c)) {
                throw new Exception($"{machine} lost");
            }

            // These are global Unity QualitySettings, so they also apply to every later
            // asynchronous texture and mesh upload, not only to this scene.
            UnityEngine.QualitySettings.asyncUploadBufferSize = 16;
            UnityEngine.QualitySettings.asyncUploadTimeSlice = 8;
            loadData.scene = _sceneData.file;
            loadData.extra = _sceneData.extraFile;
            if (string.IsNullOrEmpty(loadData.scene))
                throw new Exception("scene asset is nil");
            // The name keeps the extension, e.g. "Scenes/town.unity" becomes "town.unity".
            name = System.IO.Path.GetFileName(loadData.scene);
            // The machine enters its first act at once, so it is set after the load data.
            runtimeController.ChangeSource(c);
            GameTicker.sceneTicker.Add(this);
        }

        public void AddListener(Action<SceneEventType> listener)
        {
            _eventHandle.AddListener(listener);
        }

        public void RemoveListener(Action<SceneEventType> listener)
        {
            _eventHandle.RemoveListener(listener);
        }

        public void Invoke(SceneEventType type)
        {
            _eventHandle.Invoke(type);
        }

        public BundleCollection bundles { get; private set; } = new BundleCollection();
        /// <summary>
        /// The collection is parked in SceneResidualBundles and unlocked only when that class is
        /// cleared. Setting the property to null makes a second call do nothing, but later readers
        /// of bundles get null.
        /// </summary>
        public void RemoveBundles()
        {
            if (bundles != null)
            {
                SceneResidualBundles.Add(bundles);
                bundles = null;
            }
        }

        public override void Initialize()
        {
            
        }

        private void do_dispose()
        {
            // Without this removal the ticker would keep ticking a disposed entity.
            GameTicker.sceneTicker.Remove(this);
            _eventHandle.RemoveAllListeners();
        }

        protected override void DoDispose(bool disposing) {
            do_dispose();
            base.DoDispose(disposing);
        }

        public override void Tick(double now)
        {
            // time is refreshed before base.Tick so the state machine sees this frame's game time.
            time = GameTicker.GetTime();
            base.Tick(now);
        }

        public void Print(string str)
        {
            // Print stays silent unless the internal outputPrint flag is set.
            if (!outputPrint) {
                return;
            }
            pure.utils.debug.GlobalLogger.Log(str);
        }
    }
}
