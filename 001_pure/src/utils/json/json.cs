using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;


#if NETFX_CORE
#endif



namespace pure.utils.json
{
	public class JsonObject : JsonNode
	{
		private Dictionary<string, JsonNode> _dict = new Dictionary<string, JsonNode>();

		private bool _inline = false;
		public override bool inline
		{
			get { return _inline; }
			set { _inline = value; }
		}

		public override JsonValueType tag { get { return JsonValueType.Object; } }

		public override bool isObject { get { return true; } }

		public override Enumerator GetEnumerator() { return new Enumerator(_dict.GetEnumerator()); }

		public override JsonNode this[string aKey]
		{
			get
			{
				if (_dict.ContainsKey(aKey))
					return _dict[aKey];
				else
					return new JsonLazyCreator(this, aKey);
			}
			set
			{
				if (value == null)
					value = JsonNull.CreateOrGet();
				if (_dict.ContainsKey(aKey))
					_dict[aKey] = value;
				else
					_dict.Add(aKey, value);
			}
		}

		public override JsonNode this[int aIndex]
		{
			get
			{
				if (aIndex < 0 || aIndex >= _dict.Count)
					return null;
				return _dict.ElementAt(aIndex).Value;
			}
			set
			{
				if (value == null)
					value = JsonNull.CreateOrGet();
				if (aIndex < 0 || aIndex >= _dict.Count)
					return;
				string key = _dict.ElementAt(aIndex).Key;
				_dict[key] = value;
			}
		}

		public override int Count
		{
			get { return _dict.Count; }
		}

		public override void Add(string aKey, JsonNode item)
		{
			if (item == null)
				item = JsonNull.CreateOrGet();

			if (!string.IsNullOrEmpty(aKey))
			{
				if (_dict.ContainsKey(aKey))
					_dict[aKey] = item;
				else
					_dict.Add(aKey, item);
			}
			else
				_dict.Add(Guid.NewGuid().ToString(), item);
		}

		public override JsonNode Remove(string aKey)
		{
			if (!_dict.ContainsKey(aKey))
				return null;
			JsonNode tmp = _dict[aKey];
			_dict.Remove(aKey);
			return tmp;
		}

		public override JsonNode Remove(int aIndex)
		{
			if (aIndex < 0 || aIndex >= _dict.Count)
				return null;
			var item = _dict.ElementAt(aIndex);
			_dict.Remove(item.Key);
			return item.Value;
		}

		public override JsonNode Remove(JsonNode aNode)
		{
			try
			{
				var item = _dict.First(k => k.Value == aNode);
				_dict.Remove(item.Key);
				return aNode;
			}
			catch
			{
				return null;
			}
		}

		public override IEnumerable<JsonNode> children
		{
			get
			{
				foreach (KeyValuePair<string, JsonNode> N in _dict)
					yield return N.Value;
			}
		}

		public override bool ContainsKey(string key)
		{
			return _dict.ContainsKey(key);
		}

		public void Clear()
		{
			_dict.Clear();
		}

		internal override void WriteToStringBuilder(StringBuilder sb, int indent, int indentInc, JsonTextMode mode)
		{
			sb.Append('{');
			bool first = true;
			
			if (inline)
			{
				mode = JsonTextMode.Compact;
			}
			
			foreach (var k in _dict)
			{
				if (!first)
					sb.Append(',');
				first = false;
				if (mode == JsonTextMode.Indent)
					sb.AppendLine();
				if (mode == JsonTextMode.Indent)
					sb.Append(' ', indent + indentInc);
				sb.Append('\"').Append(JsonNode.Escape(k.Key)).Append('\"');
				if (mode == JsonTextMode.Compact)
					sb.Append(':');
				else
					sb.Append(" : ");
				k.Value.WriteToStringBuilder(sb, indent + indentInc, indentInc, mode);
			}

			if (mode == JsonTextMode.Indent)
				sb.AppendLine().Append(' ', indent);
			sb.Append('}');
		}

		internal override void WriteToStream(IJsonWriteStream stream, int indent, int indentInc, JsonTextMode mode)
		{
			stream.Write('{');
			bool first = true;
			
			if (inline)
			{
				mode = JsonTextMode.Compact;
			}
			
			foreach (var k in _dict)
			{
				if (!first)
					stream.Write(',');
				first = false;
				if (mode == JsonTextMode.Indent)
					stream.WriteLine("");
				if (mode == JsonTextMode.Indent)
					stream.Write(' ', indent + indentInc);
				stream.Write('\"').Write(JsonNode.Escape(k.Key)).Write('\"');
				if (mode == JsonTextMode.Compact)
					stream.Write(':');
				else
					stream.Write(" : ");
				k.Value.WriteToStream(stream, indent + indentInc, indentInc, mode);
			}

			if (mode == JsonTextMode.Indent)
				stream.WriteLine("").Write(' ', indent);
			stream.Write('}');
		}
	}
	// End of JSONObject

	public class JsonString : JsonNode
	{
		private string _data;

		internal JsonString(string s) { _data = s; }
		

		public override JsonValueType tag { get { return JsonValueType.String; } }

		public override Enumerator GetEnumerator() { return new Enumerator(); }

		public override string value
		{
			get { return _data; }
			set { _data = value; }
		}

		internal override void WriteToStringBuilder(StringBuilder sb, int indent, int indentInc, JsonTextMode mode)
		{
			
			sb.Append('\"').Append(JsonNode.Escape(_data)).Append('\"');
		}

		internal override void WriteToStream(IJsonWriteStream stream, int indent, int indentInc, JsonTextMode mode)
		{
			stream.Write('\"').Write(JsonNode.Escape(_data)).Write('\"');
		}

		public override bool Equals(object a)
		{
			if (base.Equals(a))
				return true;
			string s = a as string;
			if (s != null)
				return _data == s;
			JsonString s2 = a as JsonString;
			if (s2 != null)
				return _data == s2._data;
			return false;
		}

		public override int GetHashCode() { return _data.GetHashCode(); }

		public override bool isString { get { return true; } }
	}
	// End of JSONString
}
