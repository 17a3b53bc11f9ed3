/*
 * Holds a JSON object as named child nodes in a dictionary, reached by key or by position, and
 * writes it as compact text, indented text or a binary stream. Reading a missing key through the
 * string indexer returns a new JSONLazyCreator bound to this object and that key, not null.
 * JSON.Parse only forwards to JSONNode.Parse.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using System.IO;

namespace SimpleJSON
{
	public class JSONClass : JSONNode, IEnumerable
	{
		private Dictionary<string, JSONNode> m_Dict = new Dictionary<string, JSONNode>();

		public override JSONNode this[string aKey]
		{
			get
			{
				if (m_Dict.ContainsKey(aKey))
					return m_Dict[aKey];
				else
					return new JSONLazyCreator(this, aKey);
			}
			set
			{
				if (m_Dict.ContainsKey(aKey))
					m_Dict[aKey] = value;
				else
					m_Dict.Add(aKey, value);
			}
		}

		public override JSONNode this[int aIndex]
		{
			get
			{
				// A position is its place in the dictionary's enumeration order, found by a linear
				// ElementAt walk. Out-of-range reads give null, and out-of-range writes are
				// ignored.
				if (aIndex < 0 || aIndex >= m_Dict.Count)
					return null;
				return m_Dict.ElementAt(aIndex).Value;
			}
			set
			{
				if (aIndex < 0 || aIndex >= m_Dict.Count)
					return;
				string key = m_Dict.ElementAt(aIndex).Key;
				m_Dict[key] = value;
			}
		}

		public override int Count
		{
			get { return m_Dict.Count; }
		}

		public override void Add(string aKey, JSONNode aItem)
		{
			// A null or empty key gets a fresh GUID string as its key, so the item is kept but can
			// be reached only by position or enumeration. A repeated key overwrites the old value.
			if (!string.IsNullOrEmpty(aKey))
			{
				if (m_Dict.ContainsKey(aKey))
					m_Dict[aKey] = aItem;
				else
					m_Dict.Add(aKey, aItem);
			}
			else
				m_Dict.Add(Guid.NewGuid().ToString(), aItem);
		}

		public override JSONNode Remove(string aKey)
		{
			if (!m_Dict.ContainsKey(aKey))
				return null;
			JSONNode tmp = m_Dict[aKey];
			m_Dict.Remove(aKey);
			return tmp;
		}

		public override JSONNode Remove(int aIndex)
		{
			if (aIndex < 0 || aIndex >= m_Dict.Count)
				return null;
			var item = m_Dict.ElementAt(aIndex);
			m_Dict.Remove(item.Key);
			return item.Value;
		}

		public override JSONNode Remove(JSONNode aNode)
		{
			try
			{
				// First throws when no entry holds aNode, and the catch turns that into a null
				// return. Only the first matching entry is removed.
				var item = m_Dict.Where(k => k.Value == aNode).First();
				m_Dict.Remove(item.Key);
				return aNode;
			}
			catch
			{
				return null;
			}
		}

		public override IEnumerable<JSONNode> Children
		{
			get
			{
				foreach (KeyValuePair<string, JSONNode> N in m_Dict)
					yield return N.Value;
			}
		}

		/// <summary>
		/// Yields KeyValuePair entries, unlike Children, which yields only the nodes.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			foreach (KeyValuePair<string, JSONNode> T in m_Dict)
				yield return T;
		}

		public override string ToString()
		{
			string result = "{";
			foreach (KeyValuePair<string, JSONNode> N in m_Dict)
			{
				// The length test skips the separator before the first entry, because result is
				// still just "{" at that point.
				if (result.Length > 2)
					result += ", ";
				result += "\"" + Escape(N.Key) + "\":" + N.Value.ToString();
			}
			result += "}";
			return result;
		}

		public override string ToString(string aPrefix)
		{
			string result = "{ ";
			foreach (KeyValuePair<string, JSONNode> N in m_Dict)
			{
				if (result.Length > 3)
					result += ", ";
				result += "\n" + aPrefix + "   ";
				result += "\"" + Escape(N.Key) + "\" : " + N.Value.ToString(aPrefix + "   ");
			}
			result += "\n" + aPrefix + "}";
			return result;
		}

        public override string ToJSON(int prefix)
        {
            // The indent is two spaces per level plus one: prefix 0 gives 2 spaces, and prefix 1
            // gives 4.
            var s = new string(' ', (prefix + 1) * 2);
            string result = "{ ";
            foreach (KeyValuePair<string, JSONNode> N in m_Dict)
            {
                if (result.Length > 3)
                    result += ", ";
                result += "\n" + s;
                result += string.Format("\"{0}\": {1}", Escape(N.Key), N.Value.ToJSON(prefix + 1));
            }
            result += "\n" + s + "}";
            return result;
        }

        public override void Serialize(System.IO.BinaryWriter aWriter)
        {
            // Layout is a tag byte, an Int32 entry count, then for each entry the key as a
            // length-prefixed string followed by the value's own serialization.
            aWriter.Write((byte)JSONBinaryTag.Class);
            aWriter.Write(m_Dict.Count);
            foreach (string K in m_Dict.Keys)
            {
                aWriter.Write(K);
                m_Dict[K].Serialize(aWriter);
            }
        }
    }
    // End of JSONClass

    public static class JSON
    {
    	public static JSONNode Parse(string aJSON)
    	{
    		return JSONNode.Parse(aJSON);
    	}
    }
}
