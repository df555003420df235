/*
 * Wraps an XmlDocument as a cursor-based reader and writer exposed to Lua through SLua. A document
 * is loaded from a Resources text asset, a file under the persistent data path, raw bytes or a
 * string, or it is built with Create, which adds a UTF-8 declaration and a root element.
 * SelectNode moves the cursor to a node by XPath and resets iteration, and NextChild then walks
 * that node's direct children using the same cursor. Read methods take attribute or node values
 * from the cursor and fall back to the caller's default on failure. Write and remove methods edit
 * the children of the cursor node.
 */
using UnityEngine;
using System.IO;
using System.Xml;
using SLua;

[CustomLuaClass]
public class XmlObject
{
    private XmlDocument xmlDoc;
    /// <summary>
    /// Cursor used by every read, write and remove. It is null until SelectNode finds a match, and
    /// again after a failed SelectNode.
    /// </summary>
    private XmlNode _curNode;
    /// <summary>
    /// Node whose children NextChild walks. SelectNode fixes it, so moving _curNode during
    /// iteration does not change what is being iterated.
    /// </summary>
    private XmlNode _foreachIter;
    /// <summary>
    /// Index of the next child NextChild will return. After three calls it is 3 and points at the
    /// fourth child.
    /// </summary>
    private int _childIndex;

    public XmlObject()
    {

    }

    public static XmlObject FromResourcesPath(string filePath, int type)
    {
        TextAsset tAsset = UnityEngine.Resources.Load(filePath, typeof(TextAsset)) as TextAsset;
        // A missing asset gives null. A parse error from Load below is not caught and reaches the
        // caller.
        if (tAsset == null)
            return null;

        Stream stream = new MemoryStream();
        stream.Write(tAsset.bytes, 0, tAsset.bytes.Length);
        stream.Seek(0, SeekOrigin.Begin);

        XmlObject xmlObj = new XmlObject();
        xmlObj.xmlDoc = new XmlDocument();
        // With no resolver, Load does not fetch external resources such as DTDs referenced by the
        // document.
        xmlObj.xmlDoc.XmlResolver = null;
        xmlObj.xmlDoc.Load(stream);
        stream.Close();
        stream = null;

        return xmlObj;
    }

    public static XmlObject FromPersistentPath(string filePath)
    {
        // Ensures one slash between persistentDataPath and the relative path, so "save.xml"
        // becomes persistentDataPath + "/save.xml".
        if (filePath[0] != '/')
            filePath = "/" + filePath;
        filePath = Application.persistentDataPath + filePath;
        if (!File.Exists(filePath))
            return null;

        Stream stream = new FileStream(filePath, FileMode.Open);
        stream.Seek(0, SeekOrigin.Begin);

        XmlObject xmlObj = new XmlObject();
        xmlObj.xmlDoc = new XmlDocument();
        xmlObj.xmlDoc.XmlResolver = null;
        // The finally block closes the file even when Load throws, and the exception still reaches
        // the caller.
        try
        {
            xmlObj.xmlDoc.Load(stream);
        }
        finally
        {
            stream.Close();
        }
        stream = null;

        return xmlObj;
    }
    
    public static XmlObject FromBytes(byte[] bytes)
    {
        if (bytes == null || bytes.Length == 0)
            return null;

        Stream stream = new MemoryStream();
        stream.Write(bytes, 0, bytes.Length);
        stream.Seek(0, SeekOrigin.Begin);

        XmlObject xmlObj = new XmlObject();
        xmlObj.xmlDoc = new XmlDocument();
        xmlObj.xmlDoc.XmlResolver = null;
        try
        {
            xmlObj.xmlDoc.Load(stream);
        }
        catch(System.Exception e)
        {
            xmlObj.xmlDoc = null;
            xmlObj = null;
            Debug.LogError("load xml error : " + e.ToString());
        }
        finally
        {
            stream.Close();
            stream = null;
        }
        return xmlObj;
    }

    public static XmlObject FromString(string text)
    {
        if (string.IsNullOrEmpty(text))
            return null;

        MemoryStream stream = new MemoryStream();
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
        if (bytes == null || bytes.Length == 0)
        {
            stream.Close();
            return null;
        }

        stream.Write(bytes, 0, bytes.Length);
        stream.Seek(0, SeekOrigin.Begin);

        XmlObject xmlObj = new XmlObject();
        xmlObj.xmlDoc = new XmlDocument();
        xmlObj.xmlDoc.XmlResolver = null;
        xmlObj.xmlDoc.Load(stream);
        stream.Close();
        stream = null;

        return xmlObj;
    }

    public bool SelectNode(string path)
    {
        // The XPath is evaluated from the document. When nothing matches, the cursor and the
        // iterator both become null, so reads return defaults and NextChild returns false.
        _curNode = xmlDoc.SelectSingleNode(path);
        _childIndex = 0;
        _foreachIter = _curNode;
        return (_curNode != null);
    }

    public bool NextChild()
    {
        if (_foreachIter == null)
            return false;

        // ChildNodes also includes text and comment nodes. For <a>hi<b/></a>, the first call lands
        // on the text "hi" and the second on <b>.
        XmlNodeList nodeList = _foreachIter.ChildNodes;
        if (nodeList == null)
            return false;

        if (_childIndex >= nodeList.Count)
            return false;

        _curNode = nodeList.Item(_childIndex);
        ++_childIndex;
        return (_curNode != null);
    }

    public int ReadIntAttr(string key, int def)
    {
        if (_curNode == null)
            return def;

        try
        {
            // A missing attribute yields null from the indexer, so .Value throws and the default
            // is returned. ReadIntAttr("hp", 10) gives 10 when hp is absent or is "abc".
            return int.Parse(_curNode.Attributes[key].Value);
        }
        catch (System.Exception)
        {
            return def;
        }
    }

    public float ReadFloatAttr(string key, float def)
    {
        if (_curNode == null)
            return def;

        try
        {
            // InvariantCulture keeps "1.5" parsing as 1.5 on devices whose culture uses a comma as
            // the decimal separator.
            return float.Parse(_curNode.Attributes[key].Value, System.Globalization.CultureInfo.InvariantCulture);
        }
        catch (System.Exception)
        {
            return def;
        }
    }

    public string ReadStrAttr(string key, string def)
    {
        if (_curNode == null)
            return def;

        string strRet = string.Empty;
        try
        {
            strRet = _curNode.Attributes[key].Value;
        }
        catch (System.Exception)
        {
            strRet = def;
        }

        return strRet;
    }

    public int ReadIntValue(int def)
    {
        if (_curNode == null)
            return def;

        try
        {
            // An element's Value is null, so this parse only succeeds on text-like nodes such as
            // those reached through NextChild.
            return int.Parse(_curNode.Value);
        }
        catch (System.Exception)
        {
            return def;
        }
    }

    public float ReadFloatValue(float def)
    {
        if (_curNode == null)
            return def;

        try
        {
            return float.Parse(_curNode.Value, System.Globalization.CultureInfo.InvariantCulture);
        }
        catch (System.Exception)
        {
            return def;
        }
    }

    public string ReadStrValue(string def)
    {
        if (_curNode == null)
            return def;

        string strRet = string.Empty;
        try
        {
            // This does not throw for an element, so the result is null rather than def.
            strRet = _curNode.Value;
        }
        catch (System.Exception)
        {
            strRet = def;
        }

        return strRet;
    }

    public static XmlObject Create(string rootName)
    {
        XmlObject xmlObj = new XmlObject();
        xmlObj.xmlDoc = new XmlDocument();
        xmlObj.xmlDoc.AppendChild(xmlObj.xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null));
        xmlObj.xmlDoc.AppendChild(xmlObj.xmlDoc.CreateElement(rootName));
        // The root name, read as XPath from the document, selects the new root element, which
        // leaves the cursor ready for the write methods.
        xmlObj.SelectNode(rootName);
        return xmlObj;
    }
    
    public void WriteNode(string nodeName, string nodeValue, string[] attrKeys, string[] attrValues)
    {
        XmlElement nodeElement = xmlDoc.CreateElement(nodeName);
        if (!string.IsNullOrEmpty(nodeValue))
        {
            nodeElement.InnerText = nodeValue;
        }
        if (attrKeys != null && attrKeys.Length > 0)
        {
            for (int i = 0; i < attrKeys.Length; i++)
            {
                // Keys pair with values by index, and a missing value becomes empty. Keys {a,b}
                // with values {1} give a="1" b="".
                string value = (attrValues.Length > i) ? attrValues[i] : string.Empty;
                nodeElement.SetAttribute(attrKeys[i], value);
            }
        }
        // The new element is always appended, even if a child with the same name already exists.
        _curNode.AppendChild(nodeElement);
    }

    public void WriteOrReplaceNode(string nodeName, string nodeValue, string[] attrKeys, string[] attrValues)
    {
        XmlNode childNode = _curNode.SelectSingleNode(nodeName);
        XmlElement nodeElement = xmlDoc.CreateElement(nodeName);
        if (!string.IsNullOrEmpty(nodeValue))
        {
            nodeElement.InnerText = nodeValue;
        }
        if (attrKeys != null && attrKeys.Length > 0)
        {
            for (int i = 0; i < attrKeys.Length; i++)
            {
                string value = (attrValues.Length > i) ? attrValues[i] : string.Empty;
                nodeElement.SetAttribute(attrKeys[i], value);
            }
        }
        // Only the first child matching nodeName, read as XPath relative to the cursor, is
        // replaced. Otherwise the new element is appended.
        if (childNode != null)
        {
            _curNode.ReplaceChild(nodeElement, childNode);
        }
        else
        {
            _curNode.AppendChild(nodeElement);
        }
    }

    public void RemoveNode(string nodeName)
    {
        if(_curNode != null)
        {
            XmlNode childNode = _curNode.SelectSingleNode(nodeName);
            if(childNode != null)
            {
                // Only the first match is removed. Nothing happens when there is no cursor or no
                // match.
                _curNode.RemoveChild(childNode);
            }
        }
    }

    public void RemoveCurrentNode()
    {
        if (_curNode != null && _curNode.ParentNode != null)
        {
            XmlNode previousNode = _curNode.PreviousSibling;
            XmlNode parentNode = _curNode.ParentNode;
            _curNode.ParentNode.RemoveChild(_curNode);
            // Stepping the index back keeps NextChild in place. With children A,B,C, two NextChild
            // calls leave the cursor on B with index 2. Removing B leaves A,C with index 1 and the
            // cursor on A, so the next call returns C.
            _childIndex = Mathf.Max(0, _childIndex - 1);
            if(previousNode != null)
            {
                _curNode = previousNode;
            }
            else
            {
                _curNode = parentNode;
            }
        }
    }

    public void SaveFile(string savePath)
    {
        // Writes the whole document, including the declaration added by Create, to the given path.
        xmlDoc.Save(savePath);
    }

}
