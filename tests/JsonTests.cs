/*
 * Tests ForestJson parsing, lookup, editing and export, and the JSon helper that turns a member
 * list into an INSERT statement. It also tests the JsonObject and JsonArray writers,
 * to_json_string, ForestDictionary and the case-insensitive dictionary extension methods.
 */
using System.Collections.Generic;
using Jalmevik.Forest;
using Xunit;

// ForestJson over the fastJSON stand-in, and the JSON writers and dictionaries beside it.
public class JsonTests
{
    [Fact]
    public void ForestJsonReadsChangesAndWritesItems()
    {
        var j = new ForestJson();
        Assert.True(j.InitFromString("{\"Name\":\"Li \\\"Na\\\"\",\"qty\":12,\"price\":1.50,\"vip\":true,\"tags\":{\"x\":[1,\"y\"]}}"));
        // GetItem matches names in any case and returns a string's escapes as raw text; a missing
        // name gives an empty string.
        Assert.Equal("Li \\\"Na\\\"", j.GetItem("name"));
        Assert.Equal("", j.GetItem("none"));
        // Unlike GetItem, the indexer matches only the exact case, so "name" gives null.
        Assert.Equal("Name", j["Name"].Item);
        Assert.Null(j["name"]);
        Assert.Equal(12, j.GetItemInt32("QTY"));
        Assert.Equal(1.5, j.GetItemDouble("price"));
        // Export writes each scalar as a string in .NET formatting, so 1.50 becomes "1.5" and true
        // becomes "True". The same holds inside nested objects and arrays.
        Assert.Equal("{\"Name\":\"Li \\\"Na\\\"\",\"qty\":\"12\",\"price\":\"1.5\",\"vip\":\"True\",\"tags\":{\"x\":[\"1\",\"y\"]}}",
            j.ExportString());
        j.SetItem("qty", "13");
        j.SetItem("memo", "it's");
        // SetItemType finds "qty" even though the name is given in another case.
        j.SetItemType("QTY", "int");
        Assert.Equal("int", j.GetItemType("qty"));
        Assert.Equal("", j.GetItemType("none"));
        Assert.Equal("13", j.GetItem("Qty"));
        // ClearData drops every member, including "memo", which was added later.
        j.ClearData();
        Assert.Equal("", j.GetItem("memo"));

        var k = new JSon();
        // JSon takes the members without surrounding braces.
        k.InitFromString("\"code\":\"A'01\",\"qty\":2");
        // Names are backquoted, and values are single-quoted with quotes doubled, so A'01 becomes
        // 'A''01'. The number 2 is also quoted.
        Assert.Equal("insert into goods(`code`,`qty`) values('A''01','2');", k.JsonToInsertSQL("goods"));
        Assert.Equal("{\"code\":\"A'01\",\"qty\":\"2\"}", k.ExportString());

        // A null member reads as empty; a key set in other case changes the loaded one.
        var n = new ForestJson();
        n.InitFromString("{\"code\":null,\"qty\":2}");
        Assert.Equal("", n.GetItem("code"));
        n.SetItem("QTY", "3");
        Assert.Equal(3, n.GetItemInt32("qty"));
    }

    [Fact]
    public void WritersAndDictionaries()
    {
        var o = new JsonObject { { "a", 1 }, { "b", "q\"r" }, { "c", new JsonArray { true, null, new JsonObject(), 2.5 } } };
        Assert.Equal("{\"a\":1,\"b\":\"q\\\"r\",\"c\":[true,null,{},2.5]}", o.Serialize());
        var nested = new Dictionary<string, object> { { "s", new List<object> { "x", new Dictionary<string, object> { { "n", 1L } } } } };
        // to_json_string writes the long 1 as the string "1", whereas JsonObject writes 1 as a
        // bare number.
        Assert.Equal("{\"s\":[\"x\",{\"n\":\"1\"}]}", ForestJson.to_json_string(nested));
        Assert.Equal("null", ForestJson.to_json_string(null));
        // Backslash and newline are escaped in the output.
        Assert.Equal("{\"p\":\"C:\\\\a\\nb\"}", ForestJson.to_json_string(new Dictionary<string, object> { { "p", "C:\\a\nb" } }));

        var d = new ForestDictionary();
        d.Add("Shop", "1");
        // A key in another case replaces the existing entry rather than adding one, so the later
        // value 2 wins.
        d.Add("SHOP", "2");
        Assert.Single(d.dic);
        Assert.Equal(2, d.GetInt32("shop"));
        // A missing key gives 0 from the numeric getter and an empty string from GetString.
        Assert.Equal(0, d.GetDouble("none"));
        Assert.Equal("", d.GetString("none"));

        var e = new Dictionary<string, object> { { "Qty", 5L }, { "Price", "2.5" } };
        Assert.Equal(5, e.GetInt32("qty"));
        Assert.Equal(2.5, e.GetDouble("PRICE"));
        // GetValueOrKey matches only the exact case and returns the key itself when it finds
        // nothing.
        Assert.Equal("qty", e.GetValueOrKey("qty"));
        Assert.Equal(5L, e.GetValueOrKey("Qty"));
    }
}
