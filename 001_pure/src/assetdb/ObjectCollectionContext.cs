/*
 * Holds the state used while collecting objects of type T: a callback, the root and current
 * GameObjects, the scene, and accumulated error messages.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace pure.assetdb
{
    public class ObjectCollectionContext<T> where T : UnityEngine.Object
    {
        public Action<T> callback;
        public   GameObject          root;
        public  GameObject          current;

        public  Scene scene;

        public  List<string> errorInfo = new List<string>();
        
        /// <summary>
        /// Each message is prefixed with the scene name and the current object, separated by
        /// spaces.
        /// </summary>
        public void AppendError(string str)
        {
            string sceneName = scene.name;
            var info = $"{sceneName} {current} {str}";
            errorInfo.Add(info);
        }
    }
}
