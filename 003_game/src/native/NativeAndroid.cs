/*
 * Android implementation of the native interface. Its only working logic builds the name of the
 * Java bridge class from the package that NativeManager reports and caches that name in a static
 * field. The interface members return fixed default values.
 */
using pure.utils.json;
using UnityEngine;
using pure.native;

namespace game.native
{
    internal class NativeAndroid : pure.native.INativeInterface
    {
        #region Android构架

        
        private static string android_package;

        private struct AndroidThread:System.IDisposable
        {
            private bool _attached;

            internal AndroidThread(bool f = false)
            {
            }

            public void Dispose()
            {
            }
        }

        private bool _javaEnviormentChecked;
        private bool _hasJava;

        /// <summary>
        /// Computes the name once from NativeManager.AndroidPackage, adds a trailing dot if needed,
        /// and caches it. For example, "com.demo" becomes "com.demo.bridge.BridgeManager". The
        /// static field holds this full class name, not the bare package, so later reads skip the
        /// string building.
        /// </summary>
        private static string bridgeName
        {
            get
            {
                if (string.IsNullOrEmpty(android_package))
                {
                    var i = pure.native.NativeManager.AndroidPackage;
                    if (!i.EndsWith(".")) i += ".";
                    android_package = i + "bridge.BridgeManager";
                }
                return android_package;
            }
        }
        
        #endregion

        void pure.native.INativeInterface.CallMethod(JsonNode o)
        {
        }

        void INativeInterface.Log(string message, Object context, LogType type)
        {
        }

        object pure.native.INativeInterface.InvokeMethod(JsonNode arg)
        {
            return null;
        }

        int pure.native.INativeInterface.GetNetStatus()
        {
            return 0;
        }

        bool pure.native.INativeInterface.IsValidate()
        {
            return false;
        }
    }
}
