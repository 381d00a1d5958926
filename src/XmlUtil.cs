/*
 * Static helpers for reading XML that ships as Resources text assets: load a document, then walk
 * it by element name. The lookups scan only the immediate children of the given node or document
 * and return the first match, or null when nothing matches.
 */
using System;
using UnityEngine;
using System.IO.Compression;
using System.Xml;

public class XmlUtil : MonoBehaviour {
	public static string[] GetXMLNodeValues(XmlNode node, string valueName="value")
	{
		if(node.Attributes==null)return null ;
		XmlNode attributenode = node.Attributes.GetNamedItem(valueName);
		if(attributenode==null)return null;
		// Empty pieces are dropped, so "a;;b;" gives ["a","b"] and an attribute holding only ";"
		// gives an empty array rather than null.
		string[] values = attributenode.InnerText.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
		return values ;
	}

	/// <summary>
	/// Reads an XML text asset from Resources; null when it is missing or not well-formed (with a
	/// warning). External entities are not fetched.
	/// </summary>
	public static XmlDocument LoadResource(string path)
	{
		TextAsset asset = Resources.Load<TextAsset>(path);
		if (asset == null) return null;
		XmlDocument doc = new XmlDocument();
		doc.XmlResolver = null;
		try
		{
			doc.LoadXml(asset.text);
		}
		catch (XmlException e)
		{
			Debug.LogWarning("Cannot read " + path + ": " + e.Message);
			return null;
		}
		return doc;
	}

	public static XmlNode GetXMLNode(XmlDocument doc, string name)
	{
		// On a document, the children are the top-level nodes, so this finds the root element by
		// its name.
		foreach(XmlNode chnd in doc.ChildNodes)
		{
			if (chnd.Name == name)
			{
				return chnd;
			}
		}
		return null;
	}
	
	public static XmlNode GetXMLNode(XmlNode root, string name)
	{
		foreach(XmlNode chnd in root.ChildNodes)
		{
			if (chnd.Name == name)
			{
				return chnd;
			}
		}
		return null;
	}
	
	public static XmlNode GetXMLNodeWithName(XmlNode parent,string name)
	{
		foreach(XmlNode chnd in parent.ChildNodes)
		{
			if (chnd.Name == "property") //means it has name and value pairs
			{
				// Children not named "property" are skipped even when they carry a name attribute.
				XmlNode attributenode = chnd.Attributes.GetNamedItem("name");
				if (attributenode != null && attributenode.InnerText == name)
				{
					return chnd;
				}
			}
		}
		return null;
	}
}
