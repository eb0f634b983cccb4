/*
 * Parses JSON text with a recursive descent over the string, with one position index passed by ref
 * through every helper. read_value skips white space and dispatches on the first character to
 * objects, arrays, strings, literals or numbers, recursing for nested values. Each helper leaves
 * the index just past what it consumed. Parse also requires that nothing but white space follows
 * the top value. Every error is a FormatException that carries the failing position.
 */
using System;
using System.Globalization;
using System.Text;

namespace pure.utils.json
{
    public static class Json
    {
        /// <summary>
        /// Text after the top value is rejected, e.g. "1 2" throws at index 2.
        /// </summary>
        public static JsonNode Parse(string aJson)
        {
            int i = 0;
            var node = read_value(aJson, ref i);
            skip_space(aJson, ref i);
            if (i < aJson.Length) throw new FormatException(string.Format("json: unexpected '{0}' at {1}", aJson[i], i));
            return node;
        }

        /// <summary>
        /// char.IsWhiteSpace accepts any Unicode white space, more than the four characters JSON
        /// itself allows.
        /// </summary>
        private static void skip_space(string s, ref int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
        }

        private static void expect(string s, ref int i, char c)
        {
            skip_space(s, ref i);
            if (i >= s.Length || s[i] != c) throw new FormatException(string.Format("json: '{0}' expected at {1}", c, i));
            i++;
        }

        private static JsonNode read_value(string s, ref int i)
        {
            skip_space(s, ref i);
            if (i >= s.Length) throw new FormatException("json: unexpected end");
            char c = s[i];
            if (c == '{')
            {
                var o = new JsonObject();
                i++;
                skip_space(s, ref i);
                // Handles "{}" before the loop, which would otherwise demand a key.
                if (i < s.Length && s[i] == '}') { i++; return o; }
                while (true)
                {
                    skip_space(s, ref i);
                    if (i >= s.Length || s[i] != '\"') throw new FormatException(string.Format("json: key expected at {0}", i));
                    var key = read_string(s, ref i);
                    expect(s, ref i, ':');
                    o[key] = read_value(s, ref i);
                    skip_space(s, ref i);
                    // After a comma the loop demands another key, so a trailing comma as in
                    // {"a":1,} throws "key expected".
                    if (i < s.Length && s[i] == ',') { i++; continue; }
                    expect(s, ref i, '}');
                    return o;
                }
            }
            if (c == '[')
            {
                var a = new JsonArray();
                i++;
                skip_space(s, ref i);
                if (i < s.Length && s[i] == ']') { i++; return a; }
                while (true)
                {
                    // A trailing comma as in [1,] reaches read_value at ']', which matches no
                    // literal and no number digits, and throws "bad value".
                    a.Add(read_value(s, ref i));
                    skip_space(s, ref i);
                    if (i < s.Length && s[i] == ',') { i++; continue; }
                    expect(s, ref i, ']');
                    return a;
                }
            }
            if (c == '\"') return new JsonString(read_string(s, ref i));
            // Literals are matched by prefix at i; if fewer characters remain, the ordinal compare
            // sees unequal text and falls through.
            if (string.CompareOrdinal(s, i, "true", 0, 4) == 0) { i += 4; return new JsonBool(true); }
            if (string.CompareOrdinal(s, i, "false", 0, 5) == 0) { i += 5; return new JsonBool(false); }
            if (string.CompareOrdinal(s, i, "null", 0, 4) == 0) { i += 4; return JsonNull.CreateOrGet(); }
            int start = i;
            while (i < s.Length && "+-.eE0123456789".IndexOf(s[i]) >= 0) i++;
            double d;
            var num = s.Substring(start, i - start);
            if (num.Length == 0 || !double.TryParse(num, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                throw new FormatException(string.Format("json: bad value at {0}", start));
            // Keeps the source text rather than the parsed double, so the number is written back
            // exactly as read.
            return new JsonNumber(num);
        }

        /// <summary>
        /// Expects i on the opening quote and returns with i just past the closing quote.
        /// </summary>
        private static string read_string(string s, ref int i)
        {
            var sb = new StringBuilder();
            i++;
            while (i < s.Length)
            {
                char c = s[i++];
                if (c == '\"') return sb.ToString();
                if (c != '\\')
                {
                    sb.Append(c);
                    continue;
                }
                // A backslash as the last character leaves the loop and ends up as an unterminated
                // string.
                if (i >= s.Length) break;
                c = s[i++];
                switch (c)
                {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u':
                        sb.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber));
                        i += 4;
                        break;
                    // Covers \", \\ and \/ by appending the escaped character itself.
                    default: sb.Append(c); break;
                }
            }
            throw new FormatException("json: unterminated string");
        }
    }
}
