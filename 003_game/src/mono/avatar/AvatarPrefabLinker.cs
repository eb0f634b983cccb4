/*
 * Serializable pair linking a part name to its prefab.
 */
using System;
using UnityEngine;

namespace game.mono.avatar
{
    [Serializable]
    public class AvatarPrefabLinker
    {
        public string part;
        public GameObject prefab;
    }
}
