/*
 * Models a JSON document as a tree of nodes. The base class gives every query a harmless default
 * (null child, empty value, zero count), so callers can index and convert without checking the
 * node kind first. Array, number, bool and null nodes each override only what applies to them. A
 * lazy creator stands in for a missing key until something is written through it. Implicit
 * conversions turn C# strings, numbers and bools into nodes and back, using the invariant culture.
 * Text output walks the tree recursively through WriteToStringBuilder or WriteToStream, and each
 * child gets the parent's indent plus the step.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace pure.utils.json
{
    public abstract class JsonNode
    {
        /// <summary>
        /// Each concrete node reports its kind here; the lazy creator reports None, which sets it
        /// apart from a real JSON null.
        /// </summary>
        public abstract JsonValueType tag { get; }

        /// <summary>
        /// The base setter discards the value, so setting inline on a node that does not override
        /// it has no effect.
        /// </summary>
        public virtual bool inline { get { return false; } set { } }

        public virtual bool isObject { get { return false; } }

        public virtual bool isString { get { return false; } }

        public virtual string value { get { return string.Empty; } set { } }

        public virtual int Count { get { return 0; } }

        /// <summary>
        /// Reads the text form, so a bool node ("true"), a number node holding "1" and a string
        /// "true" all count as true. A JsonNull, whose value is null, gives false.
        /// </summary>
        public virtual bool boolVal { get { return value == "true" || value == "1"; } }

        /// <summary>
        /// Leaf nodes answer null here; the lazy creator overrides this to hand back another
        /// creator instead.
        /// </summary>
        public virtual JsonNode this[string aKey] { get { return null; } set { } }

        public virtual JsonNode this[int aIndex] { get { return null; } set { } }

        public virtual void Add(string aKey, JsonNode item) { }

        /// <summary>
        /// Routes to the keyed overload with an empty key; JsonArray ignores the key and appends.
        /// </summary>
        public virtual void Add(JsonNode item) { Add(string.Empty, item); }

        public virtual JsonNode Remove(string aKey) { return null; }

        public virtual JsonNode Remove(int aIndex) { return null; }

        public virtual JsonNode Remove(JsonNode aNode) { return null; }

        public virtual IEnumerable<JsonNode> children { get { yield break; } }

        public virtual bool ContainsKey(string key) { return false; }

        public abstract Enumerator GetEnumerator();

        internal abstract void WriteToStringBuilder(StringBuilder sb, int indent, int indentInc, JsonTextMode mode);

        internal abstract void WriteToStream(IJsonWriteStream stream, int indent, int indentInc, JsonTextMode mode);

        /// <summary>
        /// Uses compact mode with no indentation, so the whole tree comes out on one line.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            WriteToStringBuilder(sb, 0, 0, JsonTextMode.Compact);
            return sb.ToString();
        }

        public static string Escape(string aText)
        {
            if (aText == null) return string.Empty;
            // The 8 extra characters of capacity leave room for a few escapes before the builder
            // must grow.
            var sb = new StringBuilder(aText.Length + 8);
            foreach (char c in aText)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '\"': sb.Append("\\\""); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("X4"));
                        else sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// A null string maps to the shared JsonNull instance, not to a string node holding null.
        /// </summary>
        public static implicit operator JsonNode(string s) { return s == null ? JsonNull.CreateOrGet() : new JsonString(s); }
        /// <summary>
        /// The invariant culture keeps the digits free of locale separators, so 1234 is always
        /// "1234".
        /// </summary>
        public static implicit operator JsonNode(int n) { return new JsonNumber(n.ToString(CultureInfo.InvariantCulture)); }
        public static implicit operator JsonNode(long n) { return new JsonNumber(n.ToString(CultureInfo.InvariantCulture)); }
        /// <summary>
        /// "R" gives round-trip text, so the float parses back to the same value, and the invariant
        /// culture keeps '.' as the separator (1.5f gives "1.5" under any locale).
        /// </summary>
        public static implicit operator JsonNode(float n) { return new JsonNumber(n.ToString("R", CultureInfo.InvariantCulture)); }
        public static implicit operator JsonNode(bool b) { return new JsonBool(b); }

        /// <summary>
        /// Numbers and bools yield their stored text; a JsonNull yields null.
        /// </summary>
        public static implicit operator string(JsonNode d) { return d == null ? null : d.value; }
        /// <summary>
        /// Goes through the long conversion, so "3.7" fails the integer parse, is read as float 3.7
        /// and truncates to 3.
        /// </summary>
        public static implicit operator int(JsonNode d) { return (int)(long)d; }
        public static implicit operator long(JsonNode d)
        {
            long l;
            if (d == null) return 0;
            // Integer text is parsed exactly first, so large values such as 9007199254740993 keep
            // every digit that a float would lose.
            if (long.TryParse(d.value, NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) return l;
            // The fallback handles decimal or exponent text, e.g. "1e3" gives 1000. Non-numeric
            // text reads as 0f and so gives 0.
            return (long)(float)d;
        }
        public static implicit operator float(JsonNode d)
        {
            double v;
            // Parses as double and then narrows to float; null or non-numeric text gives 0f.
            return d != null && double.TryParse(d.value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? (float)v : 0f;
        }
        /// <summary>
        /// A null node counts as false.
        /// </summary>
        public static implicit operator bool(JsonNode d) { return d != null && d.boolVal; }

        /// <summary>
        /// Wraps either a list or a dictionary enumerator behind one foreach-compatible struct.
        /// _type 1 means array and 2 means object. The default value has _type 0, yields nothing,
        /// and is what leaf nodes return.
        /// </summary>
        public struct Enumerator
        {
            private readonly int _type;
            private List<JsonNode>.Enumerator _array;
            private Dictionary<string, JsonNode>.Enumerator _object;

            public Enumerator(List<JsonNode>.Enumerator e)
            {
                _type = 1;
                _array = e;
                _object = default;
            }

            public Enumerator(Dictionary<string, JsonNode>.Enumerator e)
            {
                _type = 2;
                _array = default;
                _object = e;
            }

            public KeyValuePair<string, JsonNode> Current
            {
                get
                {
                    // Array items carry an empty key so both kinds share the KeyValuePair shape.
                    if (_type == 1) return new KeyValuePair<string, JsonNode>(string.Empty, _array.Current);
                    return _type == 2 ? _object.Current : default;
                }
            }

            public bool MoveNext()
            {
                if (_type == 1) return _array.MoveNext();
                return _type == 2 && _object.MoveNext();
            }
        }
    }

    public class JsonArray : JsonNode
    {
        private readonly List<JsonNode> _list = new List<JsonNode>();

        public override JsonValueType tag { get { return JsonValueType.Array; } }

        public override Enumerator GetEnumerator() { return new Enumerator(_list.GetEnumerator()); }

        public override JsonNode this[int aIndex]
        {
            // Out-of-range reads return null instead of throwing.
            get { return aIndex < 0 || aIndex >= _list.Count ? null : _list[aIndex]; }
            set
            {
                // Null is stored as the JsonNull singleton so every slot holds a node that can be
                // written out.
                if (value == null) value = JsonNull.CreateOrGet();
                // Any out-of-range index appends, so both arr[-1] = x and arr[arr.Count] = x add x
                // at the end.
                if (aIndex < 0 || aIndex >= _list.Count) _list.Add(value);
                else _list[aIndex] = value;
            }
        }

        public override int Count { get { return _list.Count; } }

        /// <summary>
        /// The key is ignored; null items become the JsonNull singleton.
        /// </summary>
        public override void Add(string aKey, JsonNode item) { _list.Add(item ?? JsonNull.CreateOrGet()); }

        public override JsonNode Remove(int aIndex)
        {
            if (aIndex < 0 || aIndex >= _list.Count) return null;
            var tmp = _list[aIndex];
            _list.RemoveAt(aIndex);
            return tmp;
        }

        public override JsonNode Remove(JsonNode aNode)
        {
            // Removes only the first matching element and returns null when none matches.
            return _list.Remove(aNode) ? aNode : null;
        }

        /// <summary>
        /// Returns the live list, so adding or removing during enumeration of children fails in
        /// List's usual way.
        /// </summary>
        public override IEnumerable<JsonNode> children { get { return _list; } }

        public void Clear() { _list.Clear(); }

        internal override void WriteToStringBuilder(StringBuilder sb, int indent, int indentInc, JsonTextMode mode)
        {
            sb.Append('[');
            for (int i = 0; i < _list.Count; i++)
            {
                if (i > 0) sb.Append(',');
                // In indent mode each element starts on its own line at indent + indentInc. With
                // indent 0 and step 2, [1,2] becomes "[", "  1,", "  2", "]".
                if (mode == JsonTextMode.Indent) sb.AppendLine().Append(' ', indent + indentInc);
                _list[i].WriteToStringBuilder(sb, indent + indentInc, indentInc, mode);
            }
            // The closing bracket returns to the parent's indent, so nested arrays line up under
            // their opening line.
            if (mode == JsonTextMode.Indent) sb.AppendLine().Append(' ', indent);
            sb.Append(']');
        }

        internal override void WriteToStream(IJsonWriteStream stream, int indent, int indentInc, JsonTextMode mode)
        {
            stream.Write('[');
            for (int i = 0; i < _list.Count; i++)
            {
                if (i > 0) stream.Write(',');
                // Mirrors WriteToStringBuilder step for step so both outputs are identical.
                if (mode == JsonTextMode.Indent) stream.WriteLine("").Write(' ', indent + indentInc);
                _list[i].WriteToStream(stream, indent + indentInc, indentInc, mode);
            }
            if (mode == JsonTextMode.Indent) stream.WriteLine("").Write(' ', indent);
            stream.Write(']');
        }
    }

    public class JsonNumber : JsonNode
    {
        /// <summary>
        /// The number is kept as its original text and written back verbatim, so "1.50" is not
        /// reformatted.
        /// </summary>
        private string _data;

        /// <summary>
        /// Internal, so outside code builds numbers through the implicit conversions.
        /// </summary>
        internal JsonNumber(string s) { _data = s; }

        public override JsonValueType tag { get { return JsonValueType.Number; } }

        public override Enumerator GetEnumerator() { return new Enumerator(); }

        public override string value { get { return _data; } set { _data = value; } }

        internal override void WriteToStringBuilder(StringBuilder sb, int indent, int indentInc, JsonTextMode mode) { sb.Append(_data); }

        internal override void WriteToStream(IJsonWriteStream stream, int indent, int indentInc, JsonTextMode mode) { stream.Write(_data); }
    }

    public class JsonBool : JsonNode
    {
        private bool _data;

        internal JsonBool(bool b) { _data = b; }

        public override JsonValueType tag { get { return JsonValueType.Boolean; } }

        public override Enumerator GetEnumerator() { return new Enumerator(); }

        /// <summary>
        /// Only the exact text "true" sets true; anything else, "1" included, sets false.
        /// </summary>
        public override string value { get { return _data ? "true" : "false"; } set { _data = value == "true"; } }

        internal override void WriteToStringBuilder(StringBuilder sb, int indent, int indentInc, JsonTextMode mode) { sb.Append(value); }

        internal override void WriteToStream(IJsonWriteStream stream, int indent, int indentInc, JsonTextMode mode) { stream.Write(value); }
    }

    public class JsonNull : JsonNode
    {
        /// <summary>
        /// One shared instance, so every null in every tree is the same object and can be compared
        /// by reference.
        /// </summary>
        private static readonly JsonNull s_instance = new JsonNull();

        public static JsonNull CreateOrGet() { return s_instance; }

        public override JsonValueType tag { get { return JsonValueType.NullValue; } }

        public override Enumerator GetEnumerator() { return new Enumerator(); }

        /// <summary>
        /// A null value makes the string conversion give null and boolVal give false.
        /// </summary>
        public override string value { get { return null; } set { } }

        internal override void WriteToStringBuilder(StringBuilder sb, int indent, int indentInc, JsonTextMode mode) { sb.Append("null"); }

        internal override void WriteToStream(IJsonWriteStream stream, int indent, int indentInc, JsonTextMode mode) { stream.Write("null"); }
    }

    /// <summary>
    /// Stands for a missing key; the first write through it puts a new object under that key.
    /// </summary>
    public class JsonLazyCreator : JsonNode
    {
        /// <summary>
        /// The node that will receive the new object once something is written.
        /// </summary>
        private readonly JsonNode _node;
        /// <summary>
        /// The key under which the new object is stored in _node.
        /// </summary>
        private readonly string _key;

        public JsonLazyCreator(JsonNode aNode, string aKey)
        {
            _node = aNode;
            _key = aKey;
        }

        public override JsonValueType tag { get { return JsonValueType.None; } }

        public override Enumerator GetEnumerator() { return new Enumerator(); }

        public override string value { get { return null; } set { } }

        /// <summary>
        /// Writing through a chain builds the whole path. If c1 stands for root["a"], then
        /// c1["b"]["c"] = v runs c2.create(), which sets c1["b"]; that runs c1.create(), which puts
        /// a new object under root["a"], and it is then given "b" and finally "c".
        /// </summary>
        private JsonObject create()
        {
            var o = new JsonObject();
            _node[_key] = o;
            return o;
        }

        public override JsonNode this[string aKey]
        {
            get { return new JsonLazyCreator(this, aKey); }
            set { create()[aKey] = value; }
        }

        public override void Add(string aKey, JsonNode item) { create().Add(aKey, item); }

        internal override void WriteToStringBuilder(StringBuilder sb, int indent, int indentInc, JsonTextMode mode) { sb.Append("null"); }

        internal override void WriteToStream(IJsonWriteStream stream, int indent, int indentInc, JsonTextMode mode) { stream.Write("null"); }
    }
}
