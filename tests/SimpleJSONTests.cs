/*
 * Tests the SimpleJSON parser and node tree: reading values from parsed text, rejecting malformed
 * text with FormatException, building and editing a JSONClass, and writing it as compact text, two
 * indented text forms and a binary stream.
 */
using System;
using System.IO;
using SimpleJSON;
using Xunit;

public class SimpleJSONTests {
	[Fact]
	public void ParseAndRead () {
		JSONNode node = JSON.Parse ("{\"a\": [1, -2.5e1, \"x\\\"y\\u0041\\n\"], \"b\": {\"c\": true, \"\": null}}");
		Assert.Equal (2, node.Count);
		Assert.Equal (1, node ["a"] [0].AsInt);
		Assert.Equal (-25f, node ["a"] [1].AsFloat);
		Assert.Equal ("x\"yA\n", node ["a"] [2].Value);
		Assert.Equal ("true", node ["b"] ["c"].Value);
		// true and null are read back as the strings "true" and "null".
		Assert.Equal ("null", node ["b"] [""].Value);
		// Reading a missing key, even two levels deep, yields an empty value rather than an
		// exception.
		Assert.Equal (string.Empty, node ["missing"] ["deeper"].Value);
		// Numbers are written back as they were written (-2.5e1, not -25), while strings are
		// re-escaped.
		Assert.Equal ("[1, -2.5e1, \"x\\\"yA\\n\"]", node ["a"].ToString ());
	}

	[Theory]
	[InlineData ("{\"a\": 1")]
	[InlineData ("[1 2]")]
	[InlineData ("[1,]")]
	[InlineData ("{\"a\" 1}")]
	[InlineData ("tru")]
	[InlineData ("\"open")]
	[InlineData ("{} {}")]
	public void MalformedTextThrows (string text) {
		// Each input breaks the format in a different way: an unclosed object, a missing comma, a
		// trailing comma, a missing colon, a cut-off literal, an unclosed string and extra text
		// after the value.
		Assert.Throws<FormatException> (() => JSON.Parse (text));
	}

	[Fact]
	public void BuildEditWriteAndSerialize () {
		JSONClass person = new JSONClass ();
		JSONData age = new JSONData (30);
		person.Add ("name", new JSONData ("Ann"));
		person.Add ("age", age);
		person.Add ("city", new JSONData ("Rome"));
		JSONArray tags = new JSONArray ();
		tags.Add (null, new JSONData (1));
		person.Add ("tags", tags);
		// Indexing a missing key and setting its Value creates the nested object "extra" at the
		// end.
		person ["extra"] ["x"].Value = "y";
		// Assigning to an existing key replaces its value but keeps its position.
		person ["name"] = new JSONData ("Bo");
		Assert.Same (age, person.Remove (age));
		Assert.Null (person.Remove ("missing"));
		person.Remove ("city");
		Assert.Equal ("{\"name\":\"Bo\", \"tags\":[1], \"extra\":{\"x\":\"y\"}}", person.ToString ());
		Assert.Equal ("{ \n   \"name\" : \"Bo\", \n   \"tags\" : [ \n      1\n   ], \n   \"extra\" : { \n      \"x\" : \"y\"\n   }\n}", person.ToString (""));
		Assert.Equal ("{ \n  \"name\": \"Bo\", \n  \"tags\": [ \n    1\n    ], \n  \"extra\": { \n    \"x\": \"y\"\n    }\n  }", person.ToJSON (0));

		MemoryStream actual = new MemoryStream (), expected = new MemoryStream ();
		person.Serialize (new BinaryWriter (actual));
		BinaryWriter w = new BinaryWriter (expected);
		w.Write ((byte)JSONBinaryTag.Class);
		// Each object or array writes a tag byte, then its member count as a four-byte int, then
		// for each member its key (not for array items), then the value; numbers are stored as the
		// text "1".
		w.Write (3);
		w.Write ("name");
		w.Write ((byte)JSONBinaryTag.Value);
		w.Write ("Bo");
		w.Write ("tags");
		w.Write ((byte)JSONBinaryTag.Array);
		w.Write (1);
		w.Write ((byte)JSONBinaryTag.Value);
		w.Write ("1");
		w.Write ("extra");
		w.Write ((byte)JSONBinaryTag.Class);
		w.Write (1);
		w.Write ("x");
		w.Write ((byte)JSONBinaryTag.Value);
		w.Write ("y");
		Assert.Equal (expected.ToArray (), actual.ToArray ());
	}
}
