/*
 * Serializable effect entry: partId selects the part slot, bone names the bone, and prefab is
 * shown on Play.
 */
using System;
using UnityEngine;

namespace game.mono.avatar
{
    [Serializable]
    public class SkinEffect
    {
        public string     part;
        public int        partId;
        public string     bone;
        public int        boneId;
        public GameObject prefab;
    }
}
