/*
 * Holds an NPC's personality as serialisable numbers: a list of field-value pairs, a set of named
 * traits and two ranges. GetValue reads a named trait as a float.
 */
using game.ai.entity;
using game.ai.machine;
using game.ai.personality;
using System;
using UnityEngine;
using UnityEngine.Serialization;
using XLua;

namespace game.ai.personality
{
    /// <summary>
    /// A numbered field paired with a value. Only the constructor gives -1 and 500;
    /// default(NpcPropertyUnit) and new array entries hold 0 and 0.
    /// </summary>
    [Serializable]
    [LuaCallCSharp]
    [GCOptimize]
    public struct NpcPropertyUnit
    {
        public int                                   field;
        [FormerlySerializedAs("value")]
        public float                                 value;
        public NpcPropertyUnit(int f = -1, float v = 500f)
        {
            field = f;
            value = v;
        }
    }

    [Serializable]
    public class Personality
    {
        [SerializeField]
        protected NpcPropertyUnit[]                     _units = new NpcPropertyUnit[0];
        /// <summary>
        /// All traits start at 500 except honor, which starts at 0.
        /// </summary>
        public int                                      firm = 500;
        public int                                      voluntary = 500;
        public int                                      justice = 500;
        public int                                      guard = 500;
        public int                                      alarm = 500;
        public int                                      duty = 500;
        public int                                      seekHelp = 500;
        public int                                      help = 500;
        public int                                      survival = 500;
        public int                                      honor;
        /// <summary>
        /// The inspector limits this to between 0.1 and 50.
        /// </summary>
        [Range(0.1f, 50f)]
        public float                                    callHelpRange = 2f;
        public Vector2                                  investigateRange = new Vector2(2f, 5f);

        /// <summary>
        /// Matches the key exactly and case-sensitively. An unrecognised key returns 0 without any
        /// error.
        /// </summary>
        public float GetValue(string key)
        {
            switch(key)
            {
                case "firm":
                    return firm;
                case "voluntary":
                    return voluntary;
                case "justice":
                    return justice;
                case "guard":
                    return guard;
                case "alarm":
                    return alarm;
                case "duty":
                    return duty;
                case "seekHelp":
                    return seekHelp;
                case "help":
                    return help;
                case "survivial":
                case "survival":
                    return survival;
                case "honor":
                    return honor;
            }
            return 0;
        }

    }
}
