/*
 * A serializable pair of a name and an integer value for one skin variant condition.
 */
using System;

namespace game.mono.avatar
{
    [Serializable]
    public struct SkinVariantCondition
    {
        public string name;
        public int value;
    }
}
