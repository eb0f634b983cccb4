/*
 * Describes a place's root: its scene file, scene type flags, entry point, physics mode and
 * machine assets. While enabled it is registered as SceneCenter.root, where the latest enabled
 * instance wins; disabling clears the slot only when it still points to this instance.
 */
using System;
using game.scene;
using game.manager;
using pure.physic;
using pure.refactor;
using pure.utils.mathTools;
using pure.assetdb;
using UnityEngine;

namespace game.mono.mono
{
    [Serializable]
    public class MachineConfig
    {
        public MachineConfigType type;
        /// <summary>
        /// The asset picker accepts only files with the machine extension.
        /// </summary>
        [AssetPtr(extensions = new[] { "machine" })]
        public AssetPtr asset = new AssetPtr();
    }

    public abstract class PlaceRoot_Dll : MonoBehaviour
    {
        public Sprite nameSprite;
        public string sceneFile;
        [EnumFlag]
        public SceneType sceneType;
        public GameObject enterPoint;
        public PhysicMode pmode = PhysicMode.UseGeometry | PhysicMode.UseCollide;
        public bool isDefault;
        public MachineConfig[] machineConfigs = new MachineConfig[0];

        protected void OnEnable()
        {
            SceneCenter.root = this;
        }

        protected void OnDisable()
        {
            if (SceneCenter.root == this)
            {
                SceneCenter.root = null;
            }
        }
    }
}
