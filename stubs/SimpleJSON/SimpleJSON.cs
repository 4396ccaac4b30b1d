// Stand-in for SimpleJSON (the classic JSONNode/JSONClass/JSONArray/JSONData API): a real, strict JSON parser and writer; every scalar is kept as its text, a missing key gives a node that equals null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
	public class JSONNode
	{
		#region indexers and children

		// A node that is not an object or an array has no children: indexing it gives a node that equals null.
		public virtual JSONNode this[int aIndex]
		{
			get { return new JSONLazyCreator(this); }
			set { }
		}

		public virtual JSONNode this[string aKey]
		{
			get { return new JSONLazyCreator(this, aKey); }
			set { }
		}

		public virtual int Count { get { return 0; } }

		public virtual IEnumerable<JSONNode> Childs
		{
			get { yield break; }
		}

		public virtual void Add(string aKey, JSONNode aItem)
		{
		}

		public virtual void Add(JSONNode aItem)
		{
			Add("", aItem);
		}

		public virtual JSONNode Remove(string aKey)
		{
			return null;
		}

		public virtual JSONNode Remove(int aIndex)
		{
			return null;
		}

		public virtual JSONNode Remove(JSONNode aNode)
		{
			return aNode;
		}

		#endregion

		#region values

		public virtual string Value
		{
			get { return ""; }
			set { }
		}

		public virtual int AsInt
		{
			get
			{
				int v;
				// Parses with the invariant culture, whereas the classic library calls
				// int.TryParse with the current culture. Text that is not a whole number, such as
				// "2.5" or "", still gives 0.
				if (int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v))
					return v;
				return 0;
			}
		}

		public virtual float AsFloat
		{
			get
			{
				float v;
				// Uses the invariant culture here and in AsDouble, so "1.5" is 1.5 on every
				// device; the classic library uses the current culture, where a comma-decimal
				// locale can read the same text as another number.
				if (float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v))
					return v;
				return 0f;
			}
		}

		public virtual double AsDouble
		{
			get
			{
				double v;
				if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v))
					return v;
				return 0.0;
			}
		}

		// "true"/"false" in any case; any other non-empty text counts as true, as in the classic library.
		public virtual bool AsBool
		{
			get
			{
				bool v;
				if (bool.TryParse(Value, out v))
					return v;
				return !string.IsNullOrEmpty(Value);
			}
		}

		public virtual JSONArray AsArray
		{
			get { return this as JSONArray; }
		}

		public virtual JSONClass AsObject
		{
			get { return this as JSONClass; }
		}

		#endregion

		#region operators

		public static implicit operator JSONNode(string s)
		{
			return (s == null) ? null : new JSONData(s);
		}

		public static implicit operator string(JSONNode d)
		{
			return (d == null) ? null : d.Value;
		}

		// A lazy node (missing key) equals null; otherwise nodes compare by reference.
		public static bool operator ==(JSONNode a, object b)
		{
			if (b == null && a is JSONLazyCreator)
				return true;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(JSONNode a, object b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return ReferenceEquals(this, obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		#endregion

		#region text

		public override string ToString()
		{
			return "";
		}

		internal static string Escape(string aText)
		{
			if (aText == null)
				return "";
			StringBuilder sb = new StringBuilder(aText.Length + 2);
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
					if (c < ' ')
						sb.Append("\\u").Append(((int)c).ToString("x4"));
					else
						sb.Append(c);
					break;
				}
			}
			return sb.ToString();
		}

		internal static string ChildToString(JSONNode aNode)
		{
			return ReferenceEquals(aNode, null) ? "null" : aNode.ToString();
		}

		// Strict JSON. Empty or blank text gives null; anything that is not JSON throws.
		public static JSONNode Parse(string aJSON)
		{
			return new JSONParser(aJSON).ParseRoot();
		}

		#endregion
	}

	public class JSONArray : JSONNode, IEnumerable<JSONNode>
	{
		private List<JSONNode> m_List = new List<JSONNode>();

		public override JSONNode this[int aIndex]
		{
			get
			{
				if (aIndex < 0 || aIndex >= m_List.Count)
					return new JSONLazyCreator(this);
				return m_List[aIndex];
			}
			set
			{
				if (aIndex < 0 || aIndex >= m_List.Count)
					m_List.Add(value);
				else
					m_List[aIndex] = value;
			}
		}

		public override JSONNode this[string aKey]
		{
			get { return new JSONLazyCreator(this); }
			set { m_List.Add(value); }
		}

		public override int Count { get { return m_List.Count; } }

		public override void Add(string aKey, JSONNode aItem)
		{
			m_List.Add(aItem);
		}

		public override JSONNode Remove(int aIndex)
		{
			if (aIndex < 0 || aIndex >= m_List.Count)
				return null;
			JSONNode tmp = m_List[aIndex];
			m_List.RemoveAt(aIndex);
			return tmp;
		}

		public override JSONNode Remove(JSONNode aNode)
		{
			m_List.Remove(aNode);
			return aNode;
		}

		public override IEnumerable<JSONNode> Childs
		{
			get
			{
				foreach (JSONNode n in m_List)
					yield return n;
			}
		}

		public IEnumerator<JSONNode> GetEnumerator()
		{
			foreach (JSONNode n in m_List)
				yield return n;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder("[");
			for (int i = 0; i < m_List.Count; i++)
			{
				if (i > 0)
					sb.Append(',');
				sb.Append(ChildToString(m_List[i]));
			}
			sb.Append(']');
			return sb.ToString();
		}
	}

	public class JSONClass : JSONNode, IEnumerable<KeyValuePair<string, JSONNode>>
	{
		// Keeps the keys in the order they were added.
		private OrderedDictionary<string, JSONNode> m_Dict = new OrderedDictionary<string, JSONNode>();

		public override JSONNode this[string aKey]
		{
			get
			{
				JSONNode n;
				if (aKey != null && m_Dict.TryGetValue(aKey, out n))
					return n;
				return new JSONLazyCreator(this, aKey);
			}
			set
			{
				m_Dict[aKey] = value;
			}
		}

		public override JSONNode this[int aIndex]
		{
			get
			{
				if (aIndex < 0 || aIndex >= m_Dict.Count)
					return new JSONLazyCreator(this);
				return m_Dict.GetAt(aIndex).Value;
			}
			set
			{
				if (aIndex < 0 || aIndex >= m_Dict.Count)
					return;
				m_Dict.SetAt(aIndex, value);
			}
		}

		public override int Count { get { return m_Dict.Count; } }

		// An empty key gets a fresh unique one, as in the classic library.
		public override void Add(string aKey, JSONNode aItem)
		{
			if (string.IsNullOrEmpty(aKey))
				aKey = Guid.NewGuid().ToString();
			m_Dict[aKey] = aItem;
		}

		public override JSONNode Remove(string aKey)
		{
			JSONNode tmp;
			if (aKey == null || !m_Dict.TryGetValue(aKey, out tmp))
				return null;
			m_Dict.Remove(aKey);
			return tmp;
		}

		public override JSONNode Remove(int aIndex)
		{
			if (aIndex < 0 || aIndex >= m_Dict.Count)
				return null;
			JSONNode tmp = m_Dict.GetAt(aIndex).Value;
			m_Dict.RemoveAt(aIndex);
			return tmp;
		}

		public override JSONNode Remove(JSONNode aNode)
		{
			for (int i = 0; i < m_Dict.Count; i++)
			{
				if (ReferenceEquals(m_Dict.GetAt(i).Value, aNode))
				{
					m_Dict.RemoveAt(i);
					break;
				}
			}
			return aNode;
		}

		public override IEnumerable<JSONNode> Childs
		{
			get
			{
				foreach (KeyValuePair<string, JSONNode> kvp in m_Dict)
					yield return kvp.Value;
			}
		}

		public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator()
		{
			foreach (KeyValuePair<string, JSONNode> kvp in m_Dict)
				yield return kvp;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder("{");
			bool first = true;
			foreach (KeyValuePair<string, JSONNode> kvp in m_Dict)
			{
				if (!first)
					sb.Append(',');
				first = false;
				sb.Append('\"').Append(Escape(kvp.Key)).Append("\":").Append(ChildToString(kvp.Value));
			}
			sb.Append('}');
			return sb.ToString();
		}
	}

	// A scalar: string, number, true/false or null, all kept as text.
	public class JSONData : JSONNode
	{
		private string m_Data;

		public JSONData(string aData)
		{
			m_Data = aData;
		}

		public override string Value
		{
			get { return m_Data; }
			set { m_Data = value; }
		}

		// Quoted even for numbers, like the classic library.
		public override string ToString()
		{
			return "\"" + Escape(m_Data) + "\"";
		}
	}

	// The node a missing key or index gives: equals null, reads as empty; setting a child on it puts a new
	// object or array into its parent under the missing key.
	internal class JSONLazyCreator : JSONNode
	{
		private JSONNode m_Node;
		private string m_Key;

		public JSONLazyCreator(JSONNode aNode)
		{
			m_Node = aNode;
			m_Key = null;
		}

		public JSONLazyCreator(JSONNode aNode, string aKey)
		{
			m_Node = aNode;
			m_Key = aKey;
		}

		private void Set(JSONNode aVal)
		{
			if (m_Node == null)
				return;
			if (m_Key == null)
				m_Node.Add(aVal);
			else
				m_Node.Add(m_Key, aVal);
			m_Node = null;
		}

		public override JSONNode this[int aIndex]
		{
			get { return new JSONLazyCreator(this); }
			set
			{
				JSONArray tmp = new JSONArray();
				tmp.Add(value);
				Set(tmp);
			}
		}

		public override JSONNode this[string aKey]
		{
			get { return new JSONLazyCreator(this, aKey); }
			set
			{
				JSONClass tmp = new JSONClass();
				tmp.Add(aKey, value);
				Set(tmp);
			}
		}

		public override void Add(JSONNode aItem)
		{
			JSONArray tmp = new JSONArray();
			tmp.Add(aItem);
			Set(tmp);
		}

		public override void Add(string aKey, JSONNode aItem)
		{
			JSONClass tmp = new JSONClass();
			tmp.Add(aKey, aItem);
			Set(tmp);
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return true;
			return ReferenceEquals(this, obj);
		}

		public override int GetHashCode()
		{
			return 0;
		}

		public override string ToString()
		{
			return "";
		}
	}

	public static class JSON
	{
		public static JSONNode Parse(string aJSON)
		{
			return JSONNode.Parse(aJSON);
		}
	}

	// Recursive-descent reader of RFC 8259 JSON text.
	internal class JSONParser
	{
		private string s;
		private int pos;

		public JSONParser(string aJSON)
		{
			s = aJSON;
			pos = 0;
		}

		/// <summary>
		/// Stricter than the classic library, whose tokenizer takes unquoted words, stray
		/// characters and trailing commas as data: here {a:1}, [1,] or 01 throw an Exception giving
		/// the position, and a raw tab inside quotes throws in ParseString.
		/// </summary>
		public JSONNode ParseRoot()
		{
			if (s == null)
				return null;
			if (pos < s.Length && s[pos] == '\uFEFF')
				pos++;
			SkipWhite();
			if (pos >= s.Length)
				return null;
			JSONNode root = ParseValue();
			SkipWhite();
			if (pos < s.Length)
				throw Error("unexpected text after the value");
			return root;
		}

		private Exception Error(string aWhat)
		{
			return new Exception("JSON Parse: " + aWhat + " at position " + pos);
		}

		private void SkipWhite()
		{
			while (pos < s.Length)
			{
				char c = s[pos];
				if (c == ' ' || c == '\t' || c == '\n' || c == '\r')
					pos++;
				else
					break;
			}
		}

		private JSONNode ParseValue()
		{
			SkipWhite();
			if (pos >= s.Length)
				throw Error("unexpected end of text");
			char c = s[pos];
			switch (c)
			{
			case '{': return ParseObject();
			case '[': return ParseArray();
			case '"': return new JSONData(ParseString());
			case 't': return ParseLiteral("true");
			case 'f': return ParseLiteral("false");
			case 'n': return ParseLiteral("null");
			default:
				if (c == '-' || (c >= '0' && c <= '9'))
					return ParseNumber();
				throw Error("unexpected character '" + c + "'");
			}
		}

		private JSONNode ParseObject()
		{
			JSONClass obj = new JSONClass();
			pos++;
			SkipWhite();
			if (pos < s.Length && s[pos] == '}')
			{
				pos++;
				return obj;
			}
			while (true)
			{
				SkipWhite();
				if (pos >= s.Length || s[pos] != '"')
					throw Error("expected a key");
				string key = ParseString();
				SkipWhite();
				if (pos >= s.Length || s[pos] != ':')
					throw Error("expected ':'");
				pos++;
				JSONNode val = ParseValue();
				// The key is kept even when empty; a repeated key keeps the last value.
				obj[key] = val;
				SkipWhite();
				if (pos >= s.Length)
					throw Error("unclosed object");
				if (s[pos] == ',')
				{
					pos++;
					continue;
				}
				if (s[pos] == '}')
				{
					pos++;
					return obj;
				}
				throw Error("expected ',' or '}'");
			}
		}

		private JSONNode ParseArray()
		{
			JSONArray arr = new JSONArray();
			pos++;
			SkipWhite();
			if (pos < s.Length && s[pos] == ']')
			{
				pos++;
				return arr;
			}
			while (true)
			{
				arr.Add(ParseValue());
				SkipWhite();
				if (pos >= s.Length)
					throw Error("unclosed array");
				if (s[pos] == ',')
				{
					pos++;
					continue;
				}
				if (s[pos] == ']')
				{
					pos++;
					return arr;
				}
				throw Error("expected ',' or ']'");
			}
		}

		private string ParseString()
		{
			pos++;
			StringBuilder sb = new StringBuilder();
			while (true)
			{
				if (pos >= s.Length)
					throw Error("unclosed string");
				char c = s[pos++];
				if (c == '"')
					return sb.ToString();
				if (c < ' ')
					throw Error("control character in string");
				if (c != '\\')
				{
					sb.Append(c);
					continue;
				}
				if (pos >= s.Length)
					throw Error("unclosed string");
				char e = s[pos++];
				switch (e)
				{
				case '"': sb.Append('"'); break;
				case '\\': sb.Append('\\'); break;
				case '/': sb.Append('/'); break;
				case 'b': sb.Append('\b'); break;
				case 'f': sb.Append('\f'); break;
				case 'n': sb.Append('\n'); break;
				case 'r': sb.Append('\r'); break;
				case 't': sb.Append('\t'); break;
				case 'u':
					{
						int code;
						if (pos + 4 > s.Length || !int.TryParse(s.Substring(pos, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
							throw Error("bad \\u escape");
						sb.Append((char)code);
						pos += 4;
					}
					break;
				default:
					throw Error("bad escape '\\" + e + "'");
				}
			}
		}

		private JSONNode ParseLiteral(string aWord)
		{
			if (string.CompareOrdinal(s, pos, aWord, 0, aWord.Length) != 0)
				throw Error("unexpected word");
			pos += aWord.Length;
			return new JSONData(aWord);
		}

		// The number is kept as written.
		private JSONNode ParseNumber()
		{
			int start = pos;
			if (s[pos] == '-')
				pos++;
			if (pos >= s.Length || !IsDigit(s[pos]))
				throw Error("bad number");
			if (s[pos] == '0')
				pos++;
			else
				SkipDigits();
			if (pos < s.Length && s[pos] == '.')
			{
				pos++;
				if (pos >= s.Length || !IsDigit(s[pos]))
					throw Error("bad number");
				SkipDigits();
			}
			if (pos < s.Length && (s[pos] == 'e' || s[pos] == 'E'))
			{
				pos++;
				if (pos < s.Length && (s[pos] == '+' || s[pos] == '-'))
					pos++;
				if (pos >= s.Length || !IsDigit(s[pos]))
					throw Error("bad number");
				SkipDigits();
			}
			return new JSONData(s.Substring(start, pos - start));
		}

		private void SkipDigits()
		{
			while (pos < s.Length && IsDigit(s[pos]))
				pos++;
		}

		private static bool IsDigit(char c)
		{
			return c >= '0' && c <= '9';
		}
	}
}
