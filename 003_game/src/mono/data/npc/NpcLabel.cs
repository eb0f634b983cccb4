/*
 * A serializable pair of a label type and the GameObject style used to show it.
 */
using System;
using UnityEngine;
using XLua;

using pure.refactor;

namespace game.mono.data.npc
{
    [Serializable]
    public class NpcLabel
    {
        public NpcLabelType type;
        public GameObject style;
    }
}
