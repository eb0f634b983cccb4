/*
 * Keeps the current language name and its word, sprite and audio tables in static state. Parse
 * replaces all three maps from one language file. GetWord falls back to the key itself, while
 * FindSprite and FindAudio report misses. CallLang hands the language to a Lua module's init, and
 * RestoreUI reapplies words to UI elements. Init only sets the language name from the setting and
 * loads nothing.
 */
using System.Collections.Generic;
using pure.lua;
using pure.refactor.serialize;
using UnityEngine;
using XLua;

namespace pure.lang
{
    // A language table holds three string maps in a row: words, sprite paths and audio paths, each
    // written as a count followed by key/value string pairs.
    public static class XLang
    {
        private static string s_lang;
        private static readonly Dictionary<string, string> s_words = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> s_sprites = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> s_audios = new Dictionary<string, string>();

        public static void Parse(string lang, byte[] bytes)
        {
            s_lang = lang;
            using (var reader = new ByteReader(bytes))
            {
                // The order must match the file: words, then sprites, then audio.
                read_map(reader, s_words);
                read_map(reader, s_sprites);
                read_map(reader, s_audios);
            }
        }

        private static void read_map(IByteReader reader, Dictionary<string, string> map)
        {
            // Clearing first drops keys left from the previous language; a key repeated in the
            // file keeps its last value.
            map.Clear();
            // A count of zero or less reads no pairs.
            for (int i = reader.ReadInt(); i > 0; --i)
            {
                var key = reader.ReadString();
                map[key] = reader.ReadString();
            }
        }

        private const string ROOT = "Assets/Res/Lang/";
        private static string s_setting = "zh_cn";

        public static void Init()
        {
            s_lang = GetLangSetting();
        }

        public static string GetLangSetting()
        {
            return s_setting;
        }

        public static string GetUIFile(string lang)
        {
            // Example: "zh_cn" gives "Assets/Res/Lang/zh_cn/data.bytes".
            return $"{ROOT}{lang}/data.bytes";
        }

        public static string GetSenstivieFile(string lang)
        {
            return $"{ROOT}{lang}/sensitive.bytes";
        }

        public static void CallLang(LuaEnv env)
        {
            if (env == null) return;
            // Passes s_lang, which stays null until Init or Parse has run.
            env.Require<LuaTable>("xlang").Get<LuaFunction>("init").Action(s_lang);
        }

        public static string GetWord(string id)
        {
            // A null id returns null and a missing id returns itself, so untranslated keys show as
            // their key. GetWord(12) looks up "12".
            return id != null && s_words.TryGetValue(id, out var word) ? word : id;
        }

        public static string GetWord(int id)
        {
            return GetWord(id.ToString());
        }

        public static void RestoreUI(Transform root)
        {
            // true includes inactive children; elements with multiLang off keep their text.
            foreach (var e in root.GetComponentsInChildren<ILangElement>(true))
            {
                if (e.multiLang) e.Restore(GetWord(e.langKey));
            }
        }

        public static bool FindSprite(string id, out string url)
        {
            // A miss returns false and leaves url null.
            return s_sprites.TryGetValue(id, out url);
        }

        public static bool FindAudio(string id, out string url)
        {
            return s_audios.TryGetValue(id, out url);
        }
    }
}
