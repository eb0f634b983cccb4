/*
 * MonoBehaviour base that builds a TileScene from storeData on Awake, registers it with
 * EntityManager, and on destroy unregisters and disposes it.
 */
using game.ai.entity;
using game.manager;
using pure.physic;
using pure.utils;
using pure.utils.debug;
using System;
using UnityEngine;

namespace game.physic
{
    public abstract class NavTile_Dll : MonoBehaviour
    {
        public TileScene tileScene { get; private set; }

        public const int VERSION = 1;
        public const UInt32 MAGIC = 0xFABCCBAF;

        public short layer;
        public byte[] storeData = new byte[0];


        protected void Awake()
        {
            if(tileScene == null)
            {
                tileScene = new TileScene(this);
                // If construction reports an error, registration is skipped, but tileScene stays
                // assigned. A later Awake would then skip construction and register it.
                if (tileScene.error)
                {
                    GlobalLogger.Error($"init{this} failure");
                    return;
                }
            }
            EntityManager.RegisterNav(tileScene);
        }

        protected void OnDestroy()
        {
            if(tileScene != null)
            {
                EntityManager.RemoveNav(tileScene);
                tileScene.Dispose();
                tileScene = null;
            }
        }
    }
}
