/*
 * Exposes device and audio helpers to Lua through XLua: the battery level, plus music and
 * sound-effect volumes forwarded to SoloAudioMixer when an instance exists.
 */
using pure.lua;
using UnityEngine;
using XLua;

namespace dl.runtime
{
    [LuaCallCSharp]
    [LuaNameSpace]
    public static class DeviceInfo
    {
        [LuaNameSpace]
        public static float GetBatteryLevel()
        {
            // Unity reports battery level from 0 to 1, or -1 when it is unavailable.
            return SystemInfo.batteryLevel;
        }
        /// <summary>
        /// 设置音乐音量
        /// </summary>
        /// <param name="volume"></param>
        [LuaNameSpace]
        public static void SetMusicVolume(float volume)
        {
            // Volumes are clamped to 0 to 1, so 1.5 becomes 1 and -0.2 becomes 0, and the call
            // does nothing when no mixer instance exists.
            if (SoloAudioMixer.Instance)
            {
                SoloAudioMixer.Instance.SetMusicVolume(Mathf.Clamp01(volume));
            }
        }
        /// <summary>
        /// 设置音效音量
        /// </summary>
        /// <param name="volume"></param>
        [LuaNameSpace]
        public static void SetSoundEffectVolume(float volume)
        {
            if (SoloAudioMixer.Instance)
            {
                SoloAudioMixer.Instance.SetSoundEffectVolume(Mathf.Clamp01(volume));
            }
        }
    }
}
