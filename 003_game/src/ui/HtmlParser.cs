/*
 * Turns markup text into a display string plus a list of ITextTag objects. Parse cuts the input
 * into plain and tag segments with read_segment. A tag segment that starts with a registered
 * prefix gets a fresh tag object, which writes its own output and advances the character position.
 * Everything else, including tags that fail to parse, is copied as text with spaces made
 * non-breaking. The builders and the tag list are static and shared, so calls must not overlap.
 */
using System;
using System.Collections.Generic;
using System.Text;
using pure.ui;

namespace game.ui
{
    public static class HtmlParser
    {
        /// <summary>
        /// Keys are tag prefixes matched with StartsWith; Dictionary.Add throws on a duplicate
        /// prefix.
        /// </summary>
        private static Dictionary<string, Func<ITextTag>> parse_map = new Dictionary<string, Func<ITextTag>>();
        /// <summary>
        /// Scratch buffer reused by every read_segment call.
        /// </summary>
        readonly static StringBuilder seq_stream = new StringBuilder();

        private struct html_segement
        {
            public string str;
            public bool tag;
        }

        /// <summary>
        /// Reused by every Parse call and cleared at its start.
        /// </summary>
        private static List<ITextTag> s_tags = new List<ITextTag>();
        private static StringBuilder s_stream = new StringBuilder();

        static HtmlParser()
        {
            Add<HrefTag>("<a");
            Add<ColorTag>("<color");
            Add<ImageTag>("<quad");
            Add<MovieTag>("<movie");
            Add<PrefabTag>("<prefab");
            // Also clears the four TextMeshProUtility use* members the first time the class is
            // touched.
            TextMeshProUtility.useFontAsset = null;
            TextMeshProUtility.useTextAsset = null;
            TextMeshProUtility.useInput = null;
            TextMeshProUtility.useText = null;
        }

        public static void Add<T>(string reg) where T : ITextTag, new()
        {
            // The factory runs on each lookup, so every match gets its own tag instance.
            parse_map.Add(reg, () => new T());
        }


        /// <summary>
        /// Exact key lookup; returns null for an unregistered key.
        /// </summary>
        public static ITextTag GetITex(string reg)
        {
            Func<ITextTag> t;
            if (!parse_map.TryGetValue(reg, out t)) return null;
            return t();
        }

        public static bool TryGet(string reg, out ITextTag tag)
        {
            Func<ITextTag> t;
            if (parse_map.TryGetValue(reg, out t))
            {
                tag = t();
                return true;
            }

            tag = null;
            return false;
        }

        /// <summary>
        /// Unlike TryGet this matches by prefix, so "&lt;a href=x&gt;" hits the "&lt;a" key. When
        /// several keys are prefixes of str, whichever the dictionary enumerates first wins.
        /// </summary>
        private static bool get_tag(string str, out ITextTag tag)
        {
            foreach (var pair in parse_map)
            {
                if (!str.StartsWith(pair.Key)) continue;
                tag = pair.Value();
                return true;
            }

            tag = null;
            return false;
        }

        /// <summary>
        /// A plain segment runs up to the next '&lt;'. A tag segment runs from '&lt;' to the first
        /// '&gt;' after a "&lt;/" or a "/&gt;". "ab&lt;a x=1&gt;go&lt;/a&gt;cd" gives "ab", "&lt;a
        /// x=1&gt;go&lt;/a&gt;" and "cd". A '&lt;' with no such '&gt;' swallows the rest as plain
        /// text. '\r' is dropped.
        /// </summary>
        private static void read_segment(string str, ref int ptr, out html_segement seg)
        {
            seg = new html_segement();
            var sb = seq_stream;
            sb.Clear();
            // Needs ptr < str.Length on entry, since str[ptr] is read before the loop checks it.
            var start_with_tag = (str[ptr] == '<');
            var is_close_tag = false;
            var find_close = false;
            while (ptr < str.Length)
            {
                var ch = str[ptr];
                // A plain segment stops before the '<' without consuming it, so the next call
                // starts on the tag.
                if (!start_with_tag && ch == '<') break;
                ptr++;
                if (ch != '\r')
                {
                    sb.Append(ch);
                    if (start_with_tag)
                    {
                        // sb already holds at least '<' and '/', so the index is valid. "</"
                        // anywhere in the segment or a "/>" lookahead marks it as closing.
                        if (ch == '/' && (sb[sb.Length - 2] == '<' || (ptr < str.Length && str[ptr] == '>'))) is_close_tag = true;
                        if (ch == '>' && is_close_tag)
                        {
                            find_close = true;
                            break;
                        }
                    }
                }
            }

            seg.str = sb.ToString();
            seg.tag = start_with_tag && find_close;
        }

        /// <summary>
        /// Each space becomes U+00A0 one for one, so the length is unchanged.
        /// </summary>
        internal static string ReplaceSpace(this string str) { return str.Replace(' ', '\u00A0'); }

        public static string Parse(PRichText_Dll field, string str_in, out ITextTag[] tags)
        {
            // Null or empty input yields an empty string and the shared zero-length tag buffer.
            if (string.IsNullOrEmpty(str_in))
            {
                tags = pure.database.ZeroBuffer<ITextTag>.Buffer;
                return string.Empty;
            }

            var sptr = 0;
            s_tags.Clear();
            s_stream.Clear();
            // Counts characters written so far; plain text adds its length and tags advance it
            // through the ref parameter.
            int pos = 0;
            while (sptr < str_in.Length)
            {
                html_segement seg;
                read_segment(str_in, ref sptr, out seg);
                ITextTag hp = null;
                if (seg.tag && get_tag(seg.str, out hp))
                {
                    hp.SetHost(field);
                    // A tag that fails to parse is dropped and its raw text is output like plain
                    // text.
                    if (!hp.Parse(seg.str, ref pos, s_stream)) hp = null;
                }

                if (hp != null) s_tags.Add(hp);
                else
                {
                    var str = seg.str;
                    s_stream.Append(str.ReplaceSpace());
                    pos += str.Length;
                }
            }

            tags = s_tags.Count > 0 ? s_tags.ToArray() : pure.database.ZeroBuffer<ITextTag>.Buffer;
            // '\r' was stripped while reading, so "a\r\nb" becomes "a\nb" and then "a\r\nb" here.
            // The added '\r' characters are not counted in pos.
            return s_stream.ToString().Replace("\n", "\r\n");
        }
    }
}
