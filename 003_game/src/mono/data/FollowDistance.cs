/*
 * A serializable pair of floats holding a follow distance and a stand time.
 */
using System;

namespace game.mono.data
{
    [Serializable]
    public struct FollowDistance
    {
        public float distance;
        public float standTime;
    }
}
