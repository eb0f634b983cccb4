/*
 * Holds the game's root entity and a prefab preloader. GameEntity.Start adds the entity to the
 * main-thread ticker, initialises language and the HUD layer, then steps the app starter until it
 * ends. Each Tick advances the frame count and time before the base tick runs. PreloadAsset loads
 * a prefab by name and instantiates it, and Destroy releases both the instance and the asset
 * record.
 */
using System.Collections;
using pure.assetdb;
using pure.lang;
using pure.stateMachine;
using pure.stateMachine.core;
using pure.ticker;
using pure.utils.debug;
using game.central;
using game.mediator;
using game.ui;
using UnityEngine;

namespace game.entry
{
    public class GameEntity : ComplexEntity
    {
        public GameObject entrance;
        public GameArguments args;
        public PreloadAsset startLogo;

        private void init_system()
        {
            GameTicker.mainThreadTicker.Add(this);
            XLang.Init();
            HudManager.layer = CanvasManager.sceneGroup.GetChildAt(0);
        }
        public override void Initialize()
        {
        }
        public override void Tick(double now)
        {
            // time is read into a local, updated and written back as a whole, so frame and time
            // have both changed before base.Tick runs.
            var ti = time;
            ti.frame++;
            ti.time = now;
            time = ti;
            base.Tick(now);
        }

        public IEnumerator Start()
        {
            init_system();
            var e = EntryFactory.GetStarter();
            var s = e.Start();
            while (s.MoveNext())
            {
                yield return null;
            }
        }

        /// <summary>
        /// Set by GameLogin.Start for the length of a login run and cleared afterwards;
        /// GameLoginTask reads it through main.
        /// </summary>
        internal GameLogin login;

    }
    public class PreloadAsset
    {
        public GameObject instance;
        private Asset_Prefab _asset = null;
        internal IEnumerator Read(string name)
        {
            _asset = AssetDB.instance.SelectOne<Asset_Prefab>(AssetType.Prefab, name);
            // An unknown prefab name ends the read with instance left null; a load that yields no
            // object does the same.
            if (_asset == null) yield break;
            var task = AssetUtils.Read<GameObject>(name, AssetLife.SceneLife);
            while (!task.isDone)
            {
                yield return null;
            }
            var o = task.asset;
            if (!o)
            {
                yield break;
            }


            instance = Object.Instantiate(o);
        }

        /// <summary>
        /// Safe to call in any state: each part is released only if present, and both fields end up
        /// null.
        /// </summary>
        internal void Destroy()
        {
            if (instance)
            {
                Object.DestroyImmediate(instance);
            }

            if (_asset != null)
            {
                _asset.DestroyImmediate();
            }

            instance = null;
            _asset = null;
        }
    }


}
