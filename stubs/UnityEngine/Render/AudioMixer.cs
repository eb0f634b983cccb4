// Stand-in for the Unity engine: UnityEngine.Audio (AudioMixer keeps its exposed floats, groups by name)
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }

    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        readonly Dictionary<string, AudioMixerGroup> m_Groups = new Dictionary<string, AudioMixerGroup>();

        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            if (!m_Groups.TryGetValue(subPath, out var g))
                m_Groups[subPath] = g = new AudioMixerGroup { name = subPath };
            return new[] { g };
        }

        /// <summary>
        /// This always returns true here, whereas Unity returns false when no exposed parameter has
        /// this name.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            m_Floats[name] = value;
            return true;
        }
    }
}
