/*
 * Sends a one-time install mark. On the first launch where the native config has an AppMark entry
 * and a gate URL, it writes a marker file and starts an EnterLogger that reports login phases. Lua
 * calls SetPhase and SetOpenId to feed that logger; both do nothing unless Start created one.
 */
using System.IO;
using pure.assetdb;
using pure.database;
using pure.net;
using pure.native;
using pure.ticker;
using pure.utils.debug;
using pure.utils.fileTools;
using pure.utils.json;
using pure.utils.memory;
using pure.utils.task;
using UnityEngine;

namespace game.entry.mark
{
    [XLua.LuaCallCSharp]
    [pure.lua.LuaNameSpace]
    public static class AppMark
    {
        internal static void Start()
        {
            // The marker file's presence ends the process, so the mark is attempted once per cache
            // root.
            if (File.Exists(APP_MARK_FILE))
                return;

            JsonNode sdk_info = NativeManager.configInfo;
            if (sdk_info == null)
                return;

            if (!sdk_info.ContainsKey("AppMark"))
                return;

            var url =get_url (sdk_info);
            if (string.IsNullOrEmpty(url) )
                return;

            {
                // The marker is written before the logger starts, so a logger that fails its
                // checks is not retried on a later launch.
                JsonObject o = new JsonObject();
                o["mark"] = 1;
                FileTools.WriteFile(APP_MARK_FILE, o.ToString());
            }

            EnterLogger p = new EnterLogger { url = url };
            p.Start();

            // The logger is kept only if it found a deviceId and sent its first report.
            if (!p.ok)
                return;

            enterLogger = p;
        }

        /// <summary>
        /// Uses the IPv6 gate URL only when isIpv6 is 1 and that URL is non-empty; otherwise it
        /// returns the IPv4 URL, which may itself be empty.
        /// </summary>
        private static string get_url(JsonNode cfg)
        {
            var ip_type = (int)cfg["isIpv6"];
            // v6
            var url_v6 = (string)cfg["GateHttpV6"];
            // v4
            var url_v4 = (string)cfg["GateHttp"];

            if (ip_type != 1 || string.IsNullOrEmpty(url_v6))
            {
                return url_v4;
            }

            return url_v6;
        }

        private static readonly string APP_MARK_FILE = $"{HotfixDll.cacheRoot}/app_mark.json";
        private static EnterLogger enterLogger;

        [pure.lua.LuaNameSpace]
        public static void SetPhase(int v)
        {
            if(enterLogger != null)
            enterLogger.phase = (EnterPhase)v;
        }

        [pure.lua.LuaNameSpace]
        public static void SetOpenId(string v)
        {
            if (enterLogger != null)
                enterLogger.openId = v;
        }
    }
}
