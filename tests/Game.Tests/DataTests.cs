/*
 * Tests the XML and JSON readers: XmlObject, a cursor over a document, XmlUtil, static helpers
 * over XmlDocument and XmlNode, and JsonObject. Each loader is tried on a string, on bytes, on a
 * file in the persistent folder and on a file in Resources, and each typed read is checked to fall
 * back to its default when the value is missing, null or of the wrong kind. Further cases check
 * that float parsing ignores the current culture and that XmlObject writes, replaces and removes
 * nodes and then saves them.
 */
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using UnityEngine;
using Xunit;
using static XmlUtil;

public class DataTests : WorldTest
{
    /// <summary>
    /// Two items: the first has name, n and f attributes and the text 7, and the second has only
    /// the text 2.5; several asserts depend on this layout.
    /// </summary>
    const string Xml = "<root><item name='a' n='3' f='1.5'>7</item><item>2.5</item></root>";

    static byte[] Files()
    {
        File.WriteAllText(Application.persistentDataPath + "/c.xml", Xml);
        // The same document goes to persistentDataPath and to dataPath/Resources, whose folder is
        // created if needed, so every loader reads identical content.
        File.WriteAllText(Directory.CreateDirectory(Application.dataPath + "/Resources").FullName + "/c.xml", Xml);
        return Encoding.UTF8.GetBytes(Xml);
    }

    [Fact]
    public void XmlObjectLoadsFromEverySourceAndReadsWithDefaults()
    {
        byte[] bytes = Files();
        foreach (XmlObject x in new[] { XmlObject.FromString(Xml), XmlObject.FromBytes(bytes), XmlObject.FromPersistentPath("c.xml"), XmlObject.FromResourcesPath("c", 0) })
            Assert.True(x.SelectNode("root") && x.NextChild() && x.ReadStrAttr("name", null) == "a");
        XmlObject o = XmlObject.FromString(Xml);
        // NextChild after a failed SelectNode must also return false.
        Assert.False(o.SelectNode("root/none") || o.NextChild());
        Assert.True(o.SelectNode("root/item"));
        // name holds "a", which is not an int, so ReadIntAttr returns the default 1; x is missing,
        // so the string and float reads give their defaults.
        Assert.Equal((3, 1.5f, "d", 1, 2f), (o.ReadIntAttr("n", 0), o.ReadFloatAttr("f", 0), o.ReadStrAttr("x", "d"), o.ReadIntAttr("name", 1), o.ReadFloatAttr("x", 2)));
        // NextChild steps into the selected item's children: its only child is the text 7, and
        // there is no second one.
        Assert.True(o.NextChild() && o.ReadIntValue(0) == 7 && o.ReadStrValue(null) == "7" && !o.NextChild());
        // item[2] is XPath's 1-based index, so this selects the text 2.5, which ReadIntValue
        // rejects in favour of the default 1.
        Assert.True(o.SelectNode("root/item[2]/text()") && o.ReadFloatValue(0) == 2.5f && o.ReadIntValue(1) == 1);
        // An unclosed root and missing files must each load as null; the ?? chain makes the
        // assertion fail if any of them is not null.
        Assert.Null(XmlObject.FromBytes(Encoding.UTF8.GetBytes("<root>")) ?? XmlObject.FromPersistentPath("no") ?? XmlObject.FromResourcesPath("no", 0));
    }

    [Fact]
    public void XmlFloatsReadTheSameUnderACommaDecimalCulture()
    {
        CultureInfo old = CultureInfo.CurrentCulture;
        var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        comma.NumberFormat.NumberDecimalSeparator = ",";
        comma.NumberFormat.NumberGroupSeparator = ".";
        // With a comma decimal and a dot group separator, a culture-sensitive parse would read
        // "1.5" as 15, so these reads must parse invariantly.
        CultureInfo.CurrentCulture = comma;
        try
        {
            XmlObject o = XmlObject.FromString(Xml);
            o.SelectNode("root/item");
            XmlNode n = SelectNode(LoadFromText(Xml), "root/item");
            Assert.Equal((1.5f, 1.5f), (o.ReadFloatAttr("f", 0), ReadFloat(n, "f", 0)));
            Assert.True(o.SelectNode("root/item[2]/text()") && o.ReadFloatValue(0) == 2.5f);
        }
        finally
        {
            // The culture is restored in finally so that a failing assert does not leave later
            // tests running under the comma culture.
            CultureInfo.CurrentCulture = old;
        }
    }

    [Fact]
    public void XmlObjectWritesReplacesRemovesAndSavesNodes()
    {
        XmlObject x = XmlObject.Create("root");
        string[] id = { "id" };
        x.WriteNode("a", "1", id, new[] { "1" });
        x.WriteNode("b", null, id, new[] { "2" });
        // Two names but one value: e is written with an empty value, as the read of root/c shows.
        x.WriteNode("c", null, new[] { "id", "e" }, new[] { "3" });
        // Replacing a keeps its place, with id 5 and text 5; d is new and is appended. Once b is
        // removed the children run a(5), c(3), d(4), hence "534".
        x.WriteOrReplaceNode("a", "5", id, new[] { "5" });
        x.WriteOrReplaceNode("d", null, id, new[] { "4" });
        x.RemoveNode("b");
        x.SaveFile(Application.persistentDataPath + "/s.xml");

        XmlObject y = XmlObject.FromPersistentPath("/s.xml");
        Assert.True(y.SelectNode("root/a/text()") && y.ReadStrValue(null) == "5");
        Assert.True(y.SelectNode("root/c") && y.ReadStrAttr("e", null) == "");
        string ids = "";
        for (y.SelectNode("root"); y.NextChild();)
            ids += y.ReadStrAttr("id", null);
        Assert.Equal("534", ids);
        y.SelectNode("root");
        y.NextChild();
        // Removing a leaves the cursor before the first child, so two NextChild calls reach c and
        // then d; removing d moves the cursor back to c, which has no next sibling.
        y.RemoveCurrentNode();
        Assert.True(y.NextChild() && y.NextChild());
        y.RemoveCurrentNode();
        Assert.True(y.ReadStrAttr("id", null) == "3" && !y.NextChild());
    }

    [Fact]
    public void XmlUtilLoadsSelectsAndReadsAttributesWithDefaults()
    {
        byte[] bytes = Files();
        foreach (XmlDocument d in new[] { LoadFromText(Xml), LoadFromBytes(bytes), LoadFromPersistentPath("c.xml"), LoadFromResPath("c", 0) })
            Assert.Equal(2, SelectNodes(d, "root/item").Length);
        XmlDocument doc = LoadFromText(Xml);
        XmlNode n = SelectNode(doc, "root/item");
        Assert.Equal((3, 1.5f, "a"), (ReadInt(n, "n", 0), ReadFloat(n, "f", 0), ReadString(n, "name", null)));
        // A null node gives the default instead of throwing.
        Assert.Equal((1, 2f, "d", "e"), (ReadInt(n, "name", 1), ReadFloat(n, "x", 2), ReadString(n, "x", "d"), ReadString(null, "x", "e")));
        Assert.Empty(SelectNodes(doc, "root/none"));
        Assert.Null(SelectNode(doc, "none") ?? LoadFromText("") ?? LoadFromResPath("no", 0));
    }

    [Fact]
    public void JsonObjectReadsTypedValuesPathsAndArraysWithDefaults()
    {
        // l is beyond the int range, n is null, o nests an array two levels down, and a is an
        // array of objects.
        const string json = "{'s':'hi','e':'','b':true,'i':-1,'l':5000000000,'f':1.5,'n':null,'o':{'p':{'q':[1,2]}},'a':[{'k':1},{'k':2}]}";
        JsonObject j = JsonObject.FromBytes(Encoding.UTF8.GetBytes(json));
        // An empty string counts as missing here: e, the absent x and the null n all give "d".
        Assert.Equal(("hi", "d", "d", "d"), (JsonObject.FromString(json).ReadString("s", null), j.ReadString("e", "d"), j.ReadString("x", "d"), j.ReadString("n", "d")));
        Assert.Equal((true, false, -1, 7), (j.ReadBool("b", false), j.ReadBool("i", false), j.ReadInt("i", 0), j.ReadInt("l", 7)));
        // Unsigned reads wrap: -1 becomes 4294967295 and 5000000000 - 4294967296 = 705032704. The
        // float 1.5 is rejected and gives 7, yet ReadUlong below rounds it to 2.
        Assert.Equal((4294967295u, 705032704u, 7u), (j.ReadUint("i", 0), j.ReadUint("l", 0), j.ReadUint("f", 7)));
        Assert.Equal((-1L, 5000000000L, 7L), (j.ReadLong("i", 0), j.ReadLong("l", 0), j.ReadLong("b", 7)));
        Assert.Equal((5000000000UL, 2UL, 7UL), (j.ReadUlong("l", 0), j.ReadUlong("f", 0), j.ReadUlong("b", 7)));
        Assert.Equal((1.5f, -1f, 5000000000f, 7f), (j.ReadFloat("f", 0), j.ReadFloat("i", 7), j.ReadFloat("l", 0), j.ReadFloat("b", 7)));
        // A missing object still comes back as an object whose reads give defaults, so this is 2 +
        // 9 = 11; by contrast ReadObjectFromPath returns null for a missing path.
        Assert.Equal(11, j.ReadArray("a")[1].ReadInt("k", 0) + j.ReadObject("x").ReadInt("k", 9));
        Assert.Equal(4, j.ReadObject("o").ReadObjectFromPath("p").ReadArray("q").Length + j.ReadArrayFromPath("o/p/q").Length);
        // Arrays are null when the key holds an object, is absent, or a path ends on an object or
        // passes through a missing key.
        Assert.Null(j.ReadArray("o") ?? j.ReadArray("x") ?? j.ReadArrayFromPath("o/p") ?? j.ReadArrayFromPath("o/x/q"));
        Assert.Null(j.ReadObjectFromPath("o/x") ?? JsonObject.FromString("") ?? JsonObject.FromBytes(null));
        // Numbers and booleans are not read as strings; reading array a as an object gives one
        // whose reads return their defaults.
        Assert.Equal(("d", "d", 3), (j.ReadString("i", "d"), j.ReadString("b", "d"), j.ReadObject("a").ReadInt("k", 3)));
        Assert.Null(j.ReadObjectFromPath("s/x") ?? j.ReadObjectFromPath("a/k"));
        Assert.Null(j.ReadArrayFromPath("f/q"));
    }
}
