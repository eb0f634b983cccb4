/*
 * Implements INativeInterface for Android with bodies that do nothing and return null, 0 or false.
 * bridgeName builds a Java class name from NativeManager.AndroidPackage and caches it in a static
 * field, so the package is read only while the cache is empty.
 */
using pure.utils.json;
using UnityEngine;

namespace pure.native
{
    class NativeImpl_Android : INativeInterface
    {
        void INativeInterface.CallMethod(JsonNode o)
        {
        }

        void INativeInterface.Log(string message, UnityEngine.Object context, LogType type)
        {
        }

        object INativeInterface.InvokeMethod(JsonNode arg)
        {
            return null;
        }

        int INativeInterface.GetNetStatus()
        {
            return 0;
        }

        bool INativeInterface.IsValidate()
        {
            return false;
        }

        private static string android_package;

        private static string bridgeName
        {
            get
            {
                // The name is built once; every later read returns the cached string.
                if (string.IsNullOrEmpty(android_package))
                {
                    string package = NativeManager.AndroidPackage;
                    // A dot is appended only when missing, so "x.y" and "x.y." both give
                    // "x.y.bridge.BridgeManager".
                    if (!package.EndsWith("."))
                        package += ".";
                    android_package = package + "bridge.BridgeManager";
                }

                return android_package;
            }
        }

        private bool _javaEnviormentChecked = false;
        private bool _hasJava;

        private struct AndroidThread : System.IDisposable
        {
            bool _attached;

            internal AndroidThread(bool f = false)
            {
                _attached = false;
            }

            public void Dispose()
            {
            }
        }
    }
}
