/*
 * Settings assets for game logic. Init makes this object GameTicker.config, and
 * ProtoVerion_Dll.Init does nothing.
 */
using pure.ticker;
using UnityEngine;

namespace pure.database
{
    public abstract class ConfigureData_Dll : ScriptableObject
    {
        public int logicFrameRate = 20;
        public float moveSmooth = 0.06f;
        public float maxSpeed = 300f;
        public float bulletSmooth = 0.06f;
        public float bulletMaxSpeed = 300f;
        public ProtoVerion_Dll protoVer;

        public void Init()
        {
            GameTicker.config = this;
        }
    }

    public abstract class ProtoVerion_Dll : ScriptableObject
    {
        public void Init()
        {
        }
    }
}
