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
    }
}
