/*
 * Holds a scene's auto-play tuning, such as ranges, sight shapes, follow distances and the
 * auto-fight and follow switches. While enabled it publishes itself as SceneCenter.autoSetting, so
 * the most recently enabled instance is the one in effect.
 */
using game.manager;
using game.mono.data;
using game.mono.mono;
using game.mono.range;
using UnityEngine;

namespace game.mono.mono
{
    public abstract class PlaceAutoModeSetting_Dll : MonoBehaviour
    {
        [Range(5, 300)]
        public int aioRange = 5;
        public AssistData followData = new AssistData();
        public float[] followDistance = new float[] { 3, 2 };
        public PlayerAutoMode enterMode = PlayerAutoMode.Automatic;
        public SightData sight = new SightData(SightShape.Round, 10f, 60, 1);
        public SightData followSight = new SightData(SightShape.Round, 5, 60, 1);
        public float maxFocusRange = 10;
        public float switchFocusRange = 6;
        public bool canAutoFight = true;
        public bool canFollow = true;
        public float timeBackAuto = 3;
        public int playerPathFindLoopAdd;
        public float warmUp;

        protected void OnEnable()
        {
            SceneCenter.autoSetting = this;
        }

        protected void OnDisable()
        {
            // Clears the slot only if it still points here, so disabling an older instance does
            // not drop one that was enabled later.
            if (SceneCenter.autoSetting == this)
            {
                SceneCenter.autoSetting = null;
            }
        }
    }
}
