/*
 * Holds an inspector-editable list of string key and value pairs.
 */
using System;
using UnityEngine;

namespace game.mono.mono
{
    public abstract class CustomData_Dll : MonoBehaviour
    {
        [Serializable]
        public class KeyValue
        {
            public string key;
            public string value;
        }

        public KeyValue[] datas = new KeyValue[0];
    }
}
