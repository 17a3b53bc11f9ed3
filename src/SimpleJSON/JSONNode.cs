/*
 * Holds JSON as a tree of nodes. JSONNode is the base, with members that do nothing, JSONArray
 * keeps a list, JSONData keeps one text, and JSONLazyCreator stands in for a missing key until
 * something is written to it. Parse reads a string in one recursive pass, and every helper moves a
 * single shared index forward by ref. Printing is compact through ToString() or indented through
 * ToString(prefix) and ToJSON, and Serialize writes a tagged binary form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace SimpleJSON
{
	/// <summary>
	/// Serialize writes one of these as each node's first byte.
	/// </summary>
	public enum JSONBinaryTag
	{
		Array = 1,
		Class = 2,
		Value = 3
	}

	/// <summary>
	/// Base of every node. Members that a kind of node does not have read as empty and ignore
	/// writes.
	/// </summary>
	public class JSONNode
	{
		/// <summary>
		/// The base getters return null and the setters do nothing; only overrides store.
		/// </summary>
		public virtual JSONNode this[int aIndex] { get { return null; } set { } }

		public virtual JSONNode this[string aKey] { get { return null; } set { } }

		public virtual string Value { get { return ""; } set { } }

		public virtual int Count { get { return 0; } }

		public virtual void Add(string aKey, JSONNode aItem)
		{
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
			return null;
		}

		public virtual IEnumerable<JSONNode> Children
		{
			get { yield break; }
		}

		public override string ToString()
		{
			return "JSONNode";
		}

		public virtual string ToString(string aPrefix)
		{
			return "JSONNode";
		}

		public virtual string ToJSON(int prefix)
		{
			return ToString();
		}

		public virtual void Serialize(BinaryWriter aWriter)
		{
		}

		/// <summary>
		/// A failed parse leaves 0. "12" gives 12, while "1.5" and "abc" give 0, since the integer
		/// style allows no decimal point.
		/// </summary>
		public virtual int AsInt
		{
			get
			{
				int v = 0;
				int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v);
				return v;
			}
		}

		public virtual float AsFloat
		{
			get
			{
				float v = 0.0f;
				float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v);
				return v;
			}
		}

		public virtual JSONArray AsArray
		{
			get { return this as JSONArray; }
		}

		/// <summary>
		/// A null node gives null, and the base and lazy nodes give "".
		/// </summary>
		public static implicit operator string(JSONNode d)
		{
			return (d == null) ? null : d.Value;
		}

		/// <summary>
		/// Escapes the backslash, the quote and five control characters; everything else passes
		/// unchanged, so a"b becomes a\"b.
		/// </summary>
		public static string Escape(string aText)
		{
			StringBuilder result = new StringBuilder();
			foreach (char c in aText)
			{
				switch (c)
				{
					case '\\': result.Append("\\\\"); break;
					case '\"': result.Append("\\\""); break;
					case '\n': result.Append("\\n"); break;
					case '\r': result.Append("\\r"); break;
					case '\t': result.Append("\\t"); break;
					case '\b': result.Append("\\b"); break;
					case '\f': result.Append("\\f"); break;
					default: result.Append(c); break;
				}
			}
			return result.ToString();
		}

		/// <summary>
		/// Reads one value and nothing after it but white space; a malformed text throws a
		/// FormatException.
		/// </summary>
		public static JSONNode Parse(string aJSON)
		{
			int i = 0;
			JSONNode result = ParseValue(aJSON, ref i);
			// Trailing white space is allowed and anything else is not: "[1] x" stops at 3, skips
			// to 4 and throws there.
			if (Skip(aJSON, ref i) < aJSON.Length)
				throw new FormatException("JSON: unexpected text at " + i);
			return result;
		}

		/// <summary>
		/// Returns the new index, so callers can test the position in the same expression.
		/// </summary>
		private static int Skip(string aJSON, ref int i)
		{
			while (i < aJSON.Length && char.IsWhiteSpace(aJSON[i]))
				i++;
			return i;
		}

		private static void Expect(string aJSON, ref int i, char c)
		{
			if (Skip(aJSON, ref i) >= aJSON.Length || aJSON[i] != c)
				throw new FormatException("JSON: '" + c + "' expected at " + i);
			i++;
		}

		private static JSONNode ParseValue(string aJSON, ref int i)
		{
			if (Skip(aJSON, ref i) >= aJSON.Length)
				throw new FormatException("JSON: value expected at " + i);
			char c = aJSON[i];
			if (c == '{' || c == '[')
			{
				i++;
				char end = c == '{' ? '}' : ']';
				JSONNode node = c == '{' ? (JSONNode)new JSONClass() : new JSONArray();
				bool first = true;
				// A comma is required before every element except the first. "[1,]" consumes the
				// comma, then parses an empty token and throws.
				while (Skip(aJSON, ref i) < aJSON.Length && aJSON[i] != end)
				{
					if (!first)
						Expect(aJSON, ref i, ',');
					first = false;
					if (c == '{')
					{
						string key = ParseString(aJSON, ref i);
						Expect(aJSON, ref i, ':');
						node[key] = ParseValue(aJSON, ref i);
					}
					else
						node.Add(null, ParseValue(aJSON, ref i));
				}
				Expect(aJSON, ref i, end);
				return node;
			}
			if (c == '"')
				return new JSONData(ParseString(aJSON, ref i));
			int start = i;
			// A bare token runs until a comma, a closing bracket or white space; only true, false,
			// null or a number is accepted.
			while (i < aJSON.Length && ",]} \t\r\n".IndexOf(aJSON[i]) < 0)
				i++;
			string token = aJSON.Substring(start, i - start);
			double number;
			if (token != "true" && token != "false" && token != "null" &&
				!double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
				throw new FormatException("JSON: bad value '" + token + "' at " + start);
			// Keeps the token as written, unquoted, so 1e3 prints back as 1e3.
			return new JSONData(token, false);
		}

		private static string ParseString(string aJSON, ref int i)
		{
			Expect(aJSON, ref i, '"');
			StringBuilder result = new StringBuilder();
			while (true)
			{
				if (i >= aJSON.Length)
					throw new FormatException("JSON: unterminated string");
				char c = aJSON[i++];
				if (c == '"')
					return result.ToString();
				if (c == '\\')
				{
					if (i >= aJSON.Length)
						throw new FormatException("JSON: unterminated string");
					c = aJSON[i++];
					switch (c)
					{
						case 'n': c = '\n'; break;
						case 'r': c = '\r'; break;
						case 't': c = '\t'; break;
						case 'b': c = '\b'; break;
						case 'f': c = '\f'; break;
						case 'u':
							if (i + 4 > aJSON.Length)
								throw new FormatException("JSON: bad escape at " + i);
							c = (char)int.Parse(aJSON.Substring(i, 4), NumberStyles.AllowHexSpecifier);
							i += 4;
							break;
					}
				}
				result.Append(c);
			}
		}
	}
	// End of JSONNode

	public class JSONArray : JSONNode, IEnumerable
	{
		private List<JSONNode> m_List = new List<JSONNode>();

		public override JSONNode this[int aIndex]
		{
			get
			{
				if (aIndex < 0 || aIndex >= m_List.Count)
					return null;
				return m_List[aIndex];
			}
			set
			{
				// An index outside the array appends.
				if (aIndex < 0 || aIndex >= m_List.Count)
					m_List.Add(value);
				else
					m_List[aIndex] = value;
			}
		}

		public override int Count
		{
			get { return m_List.Count; }
		}

		/// <summary>Appends; an array has no keys.</summary>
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

		/// <summary>
		/// Returns the given node whether or not it was in the list.
		/// </summary>
		public override JSONNode Remove(JSONNode aNode)
		{
			m_List.Remove(aNode);
			return aNode;
		}

		public override IEnumerable<JSONNode> Children
		{
			get { return m_List; }
		}

		public IEnumerator GetEnumerator()
		{
			return m_List.GetEnumerator();
		}

		public override string ToString()
		{
			// Joins each child's ToString, so a number 1 and a string a print as [1, "a"].
			return "[" + string.Join(", ", m_List) + "]";
		}

		public override string ToString(string aPrefix)
		{
			string result = "[ ";
			foreach (JSONNode N in m_List)
			{
				// "[ " is 2 long, so the first element gets no comma and every later one does.
				if (result.Length > 3)
					result += ", ";
				result += "\n" + aPrefix + "   " + N.ToString(aPrefix + "   ");
			}
			result += "\n" + aPrefix + "]";
			return result;
		}

		public override string ToJSON(int prefix)
		{
			// At prefix 0 the elements and the closing bracket are indented by 2 spaces.
			var s = new string(' ', (prefix + 1) * 2);
			string result = "[ ";
			foreach (JSONNode N in m_List)
			{
				if (result.Length > 3)
					result += ", ";
				result += "\n" + s + N.ToJSON(prefix + 1);
			}
			result += "\n" + s + "]";
			return result;
		}

		public override void Serialize(BinaryWriter aWriter)
		{
			aWriter.Write((byte)JSONBinaryTag.Array);
			// The count precedes the children, so a reader knows how many nodes follow.
			aWriter.Write(m_List.Count);
			foreach (JSONNode N in m_List)
				N.Serialize(aWriter);
		}
	}
	// End of JSONArray

	/// <summary>
	/// A string, or a literal (number, true, false, null) that prints without quotes.
	/// </summary>
	public class JSONData : JSONNode
	{
		private string m_Data;
		/// <summary>
		/// Decides whether ToString wraps the text in escaped quotes.
		/// </summary>
		private bool m_Quoted;

		public JSONData(string aData) : this(aData, true)
		{
		}

		/// <summary>
		/// The R format at invariant culture round-trips, so 0.1 is stored as the bare literal 0.1.
		/// </summary>
		public JSONData(double aData) : this(aData.ToString("R", CultureInfo.InvariantCulture), false)
		{
		}

		internal JSONData(string aData, bool aQuoted)
		{
			m_Data = aData;
			m_Quoted = aQuoted;
		}

		public override string Value
		{
			get { return m_Data; }
			set
			{
				m_Data = value;
				// Setting a value always makes a quoted string, so setting "5" prints as "5".
				m_Quoted = true;
			}
		}

		public override string ToString()
		{
			return m_Quoted ? "\"" + Escape(m_Data) + "\"" : m_Data;
		}

		public override string ToString(string aPrefix)
		{
			return ToString();
		}

		public override void Serialize(BinaryWriter aWriter)
		{
			aWriter.Write((byte)JSONBinaryTag.Value);
			aWriter.Write(m_Data);
		}
	}
	// End of JSONData

	/// <summary>
	/// What an absent key of an object reads as: an empty value. Setting a value on it makes it a
	/// real member of that object.
	/// </summary>
	public class JSONLazyCreator : JSONNode
	{
		private JSONNode m_Node;
		private string m_Key;

		public JSONLazyCreator(JSONNode aNode, string aKey)
		{
			m_Node = aNode;
			m_Key = aKey;
		}

		/// <summary>
		/// Writes into the parent under the stored key. If the parent is itself a creator, setting
		/// a["x"]["y"].Value builds {y: v} and then stores it as a["x"].
		/// </summary>
		private void Set(JSONNode aVal)
		{
			m_Node[m_Key] = aVal;
		}

		public override JSONNode this[string aKey]
		{
			// Nothing is written until a set reaches the chain.
			get { return new JSONLazyCreator(this, aKey); }
			set
			{
				JSONClass tmp = new JSONClass();
				tmp[aKey] = value;
				Set(tmp);
			}
		}

		public override string Value
		{
			get { return ""; }
			set { Set(new JSONData(value)); }
		}

		public override void Add(string aKey, JSONNode aItem)
		{
			JSONClass tmp = new JSONClass();
			tmp.Add(aKey, aItem);
			Set(tmp);
		}

		public override string ToString()
		{
			return "";
		}

		public override string ToString(string aPrefix)
		{
			return "";
		}
	}
	// End of JSONLazyCreator
}
