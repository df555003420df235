/*
 * Builds XmlDocument objects from a Resources text asset, a file under persistentDataPath, a byte
 * array or a string. Each loader copies the data into a stream and rewinds it before parsing.
 * XPath lookups and attribute readers then work on the result. Every loader sets XmlResolver to
 * null before Load, so external entities and DTDs are not fetched. The attribute readers return
 * the caller's default for a missing attribute or a parse failure instead of throwing.
 */
using System;
using UnityEngine;
using System.Xml;
using System.Text;
using System.IO;
using File = System.IO.File;
using SLua;

[CustomLuaClass]
public class XmlUtil
{
    public static XmlDocument LoadFromResPath(string filePath, int type)
    {
        // Resources paths are relative to a Resources folder and carry no file extension; a
        // missing or non-text asset gives null here.
        TextAsset textAsset = Resources.Load(filePath, typeof(TextAsset)) as TextAsset;
        if (textAsset == null)
        {
            return null;
        }

        Stream sreader = new MemoryStream();
        sreader.Write(textAsset.bytes, 0, textAsset.bytes.Length);
        // Rewinding is required: after Write the position sits at the end, and Load would see no
        // data.
        sreader.Seek(0, SeekOrigin.Begin);
        
        if (sreader == null)
        {
            return null;
        }

        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        doc.Load(sreader);
        sreader.Close();
        sreader = null;
        return doc;
    }

    public static XmlDocument LoadFromPersistentPath(string filePath)
    {
        // filePath must be non-empty; "cfg/a.xml" becomes persistentDataPath + "/cfg/a.xml". A
        // missing file throws from the FileStream constructor.
        if (filePath[0] != '/')
            filePath = "/" + filePath;
        filePath = UnityEngine.Application.persistentDataPath + filePath;
        Stream sreader = new FileStream(filePath, FileMode.Open);
        sreader.Seek(0, SeekOrigin.Begin);
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        // The finally closes the file even when the XML is malformed; the parse exception still
        // reaches the caller.
        try
        {
            doc.Load(sreader);
        }
        finally
        {
            sreader.Close();
        }
        sreader = null;
        return doc;
    }
    public static XmlDocument LoadFromBytes(byte[] bytes)
    {
        Stream sreader = new MemoryStream();
        sreader.Write(bytes, 0, bytes.Length);
        sreader.Seek(0, SeekOrigin.Begin);
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        doc.Load(sreader);
        sreader.Close();
        sreader = null;
        return doc;
    }

    public static XmlDocument LoadFromText(string text)
    {
        Stream sreader = new MemoryStream();
        byte[] bytes = Encoding.UTF8.GetBytes(text);
        // Empty text returns null instead of reaching Load with an empty stream.
        if (bytes == null || bytes.Length == 0)
        {
            sreader.Close();
            return null;
        }
        sreader.Write(bytes, 0, bytes.Length);
        sreader.Seek(0, SeekOrigin.Begin);
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        doc.Load(sreader);
        sreader.Close();
        sreader = null;
        return doc;
    }

    public static XmlNode SelectNode(XmlDocument doc, string path)
    {
        return doc.SelectSingleNode(path);
    }

    public static XmlNode[] SelectNodes(XmlDocument doc, string path)
    {
        XmlNodeList nodeList = doc.SelectNodes(path);
        // Copies the live node list into a plain array sized from Count.
        var nodes = new XmlNode[nodeList.Count];
        for (int i = 0; i < nodeList.Count; i++)
        {
            nodes[i] = nodeList[i];
        }
        return nodes;
    }

    public static int ReadInt(XmlNode node, string key, int def)
    {
        // A null node, a missing attribute (the indexer gives null) or text such as "abc" all
        // throw here and fall back to def.
        try
        {
            int value = int.Parse(node.Attributes[key].Value);
            return value;
        }
        catch (Exception e)
        {
            return def;
        }
    }

    public static float ReadFloat(XmlNode node, string key, float def)
    {
        try
        {
            // Invariant culture makes "1.5" parse the same on devices whose locale uses a decimal
            // comma.
            float value = float.Parse(node.Attributes[key].Value, System.Globalization.CultureInfo.InvariantCulture);
            return value;
        }
        catch (Exception e)
        {
            return def;
        }
    }

    public static string ReadString(XmlNode node, string key, string def)
    {
        if (node == null)
            return def;
        var str = string.Empty;
        try
        {
            str = node.Attributes[key].Value;
        }
        catch (Exception e)
        {
            str = def;
        }
        return str;
    }
}
