/*
 * Serializable record tying a name and file to a prefab and its avatar info.
 */
using System;
using UnityEngine;

namespace game.mono.avatar
{
    [Serializable]
    public class AvatarData
    {
        public string name;
        public string file;
        public GameObject prefab;
        public AvatarInfo_Dll avatar;
    }
}
