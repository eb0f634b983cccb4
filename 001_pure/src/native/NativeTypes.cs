/*
 * Types for the native platform bridge: a download policy choice, the INativeInterface contract,
 * form types, and the string method names used in native calls.
 */
using pure.lua;
using pure.utils.json;

namespace pure.native
{
    public enum AppDownloadPolicy
    {
        Unity = 0,
        Native = 1,
    }

    public interface INativeInterface
    {
        /// <summary>
        /// CallMethod takes a JSON form and returns nothing, while InvokeMethod returns an object.
        /// </summary>
        void CallMethod(JsonNode form);
        void Log(string message, UnityEngine.Object context, UnityEngine.LogType type);
        bool IsValidate();
        object InvokeMethod(JsonNode arg);
        int GetNetStatus();
    }

    public enum NativeFormType
    {
        Call = 0,
        Get = 1,
    }

    /// <summary>
    /// Each constant is a method name string; every one except INVOKE_BUILD_CONFIG carries
    /// LuaNameSpace, as the class itself does.
    /// </summary>
    [LuaNameSpace]
    public static class NativeMethod
    {
        [LuaNameSpace]
        public const string REQUEST_START = "requestStart";
        [LuaNameSpace]
        public const string REQUEST_LOGIN_TYPES = "requestLoginTypes";
        [LuaNameSpace]
        public const string REQUEST_PERMISSION = "requestPermission";
        [LuaNameSpace]
        public const string REQUEST_DIALOG = "dialog";
        [LuaNameSpace]
        public const string START_LOGIN = "startLogin";
        [LuaNameSpace]
        public const string REQUEST_LOGIN = "requestLogin";
        [LuaNameSpace]
        public const string REQUEST_CHARGE = "requestCharge";
        [LuaNameSpace]
        public const string CALL_LOGOUT = "logout";
        [LuaNameSpace]
        public const string RECV_LOGOUT = "recvLogout";
        [LuaNameSpace]
        public const string CALL_TOAST = "toast";
        [LuaNameSpace]
        public const string CALL_ALERT = "alert";
        [LuaNameSpace]
        public const string CALL_REBOOT = "reboot";
        public const string INVOKE_BUILD_CONFIG = "getBuildConfig";
        [LuaNameSpace]
        public const string REQUEST_INSTALL = "requestInstaller";
        [LuaNameSpace]
        public const string REQUEST_DOWNLOAD_PROGRESS = "requestAppDownloadProcess";
        [LuaNameSpace]
        public const string CALL_DOWNLOAD_PROGRESS = "callAppDownloadProcess";
    }
}
