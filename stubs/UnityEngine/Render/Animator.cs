// Stand-in for the Unity engine: Animator (parameters kept in dictionaries, Play records the state), no posing
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9
    }

    public class AnimatorControllerParameter
    {
        public int nameHash { get; internal set; }
        public AnimatorControllerParameterType type { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, AnimatorControllerParameter> m_Params = new Dictionary<int, AnimatorControllerParameter>();
        readonly Dictionary<int, float> m_Values = new Dictionary<int, float>();
        int m_State;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public AnimatorCullingMode cullingMode { get; set; }

        public AnimatorControllerParameter[] parameters
        {
            get { return new List<AnimatorControllerParameter>(m_Params.Values).ToArray(); }
        }

        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return (int)~crc;
        }

        void Set(int id, AnimatorControllerParameterType type, float value)
        {
            // Any id becomes a parameter the first time it is set, so parameters lists every id
            // set so far. Unity's parameters come from the controller, and setting an undefined
            // one only logs a warning.
            if (!m_Params.ContainsKey(id))
                m_Params[id] = new AnimatorControllerParameter { nameHash = id, type = type };
            m_Values[id] = value;
        }

        float Get(int id)
        {
            return m_Values.TryGetValue(id, out var v) ? v : 0f;
        }

        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public bool GetBool(int id) { return Get(id) != 0f; }
        public void SetBool(int id, bool value) { Set(id, AnimatorControllerParameterType.Bool, value ? 1f : 0f); }
        public int GetInteger(int id) { return (int)Get(id); }
        public void SetInteger(int id, int value) { Set(id, AnimatorControllerParameterType.Int, value); }
        public void SetFloat(int id, float value) { Set(id, AnimatorControllerParameterType.Float, value); }
        public void SetTrigger(int id) { Set(id, AnimatorControllerParameterType.Trigger, 1f); }

        public bool HasState(int layerIndex, int stateID)
        {
            // Both arguments are ignored: this is true whenever a controller is set, whereas Unity
            // checks that the layer has that state.
            return runtimeAnimatorController;
        }

        public void Play(string stateName)
        {
            m_State = StringToHash(stateName);
        }

        public bool IsInTransition(int layerIndex)
        {
            return false;
        }

        public void Rebind()
        {
            m_Values.Clear();
        }
    }
}
