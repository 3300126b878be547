using System;
using System.Collections;
using System.Collections.Generic;

using Android.Graphics;

namespace shared_base
{
	/// <summary>
	/// One node of an app's content tree. In the bundle a node is a plist dictionary with the
	/// DatField keys: "TAG" (string), "ATTRIBUTES" (dictionary of strings), "TEXT" (string) and
	/// "CHILDREN" (array of nodes); all but TAG may be absent. Parts are read from the Plist on
	/// first use; attributes and text set later are kept in memory over them. Children are read
	/// once and kept, so the same child object is seen again. Every access locks the plist's
	/// stream (a node built in memory locks an object of its own).
	/// </summary>
	public class XmlNode : IEnumerable<XmlNode>
	{
		private Plist plist;
		private int objectRef;
		protected object sync;

		private Dictionary<string, int> parts;
		private bool tagRead;
		private string tag;
		private bool textRead;
		private string text;
		// Values read or set so far; attributeRefs holds the plist refs of all stored attributes.
		private Dictionary<string, string> attributes;
		private Dictionary<string, int> attributeRefs;
		protected List<XmlNode> children;

		public XmlNode(int objectRef, Plist plist)
		{
			this.objectRef = objectRef;
			this.plist = plist;
			sync = plist.Stream;
		}

		/// <summary>
		/// A node held in memory only.
		/// </summary>
		protected XmlNode(string tagName, string text)
		{
			sync = new object();
			tag = tagName;
			this.text = text;
			tagRead = true;
			textRead = true;
			attributes = new Dictionary<string, string>();
			attributeRefs = new Dictionary<string, int>();
			children = new List<XmlNode>();
		}

		/// <summary>
		/// A deep copy held in memory: changing it or its children leaves other untouched.
		/// </summary>
		public XmlNode(XmlNode other) : this(other.getTagName(), other.getText())
		{
			lock (other.sync)
			{
				foreach (KeyValuePair<string, string> a in other.fullAttributeAccess())
				{
					attributes[a.Key] = a.Value;
				}
				foreach (XmlNode child in other.getChildren())
				{
					children.Add(new XmlNode(child));
				}
			}
		}

		private Dictionary<string, int> getParts()
		{
			if (parts == null)
			{
				parts = new Dictionary<string, int>();
				plist.readRefIDsForDictionary(objectRef, parts);
			}
			return parts;
		}

		private string readPart(DatField field)
		{
			int r;
			return getParts().TryGetValue(field.ToString(), out r) ? plist.readStringRef(r) : null;
		}

		private void loadAttributeRefs()
		{
			if (attributes == null)
			{
				attributes = new Dictionary<string, string>();
				attributeRefs = new Dictionary<string, int>();
				int r;
				if (getParts().TryGetValue(DatField.ATTRIBUTES.ToString(), out r))
				{
					plist.readRefIDsForDictionary(r, attributeRefs);
				}
			}
		}

		private List<XmlNode> loadChildren()
		{
			if (children == null)
			{
				children = new List<XmlNode>();
				int r;
				if (getParts().TryGetValue(DatField.CHILDREN.ToString(), out r))
				{
					foreach (int childRef in plist.getArrayObjectRefs(r))
					{
						children.Add(new XmlNode(childRef, plist));
					}
				}
			}
			return children;
		}

		public string getTagName()
		{
			lock (sync)
			{
				if (!tagRead)
				{
					tag = readPart(DatField.TAG);
					tagRead = true;
				}
				return tag;
			}
		}

		/// <summary>
		/// The element text; empty, never null, when the node has none.
		/// </summary>
		public string getText()
		{
			lock (sync)
			{
				if (!textRead)
				{
					text = readPart(DatField.TEXT);
					textRead = true;
				}
				return text ?? string.Empty;
			}
		}

		public void setReplacementText(string text)
		{
			lock (sync)
			{
				this.text = text;
				textRead = true;
			}
		}

		/// <summary>
		/// null only when the attribute is absent; an empty value is returned as it is.
		/// </summary>
		public string getAttribute(string name)
		{
			lock (sync)
			{
				loadAttributeRefs();
				string value;
				if (attributes.TryGetValue(name, out value))
				{
					return value;
				}
				int r;
				if (attributeRefs.TryGetValue(name, out r))
				{
					value = plist.readStringRef(r);
					attributes[name] = value;
				}
				return value;
			}
		}

		public string getAttribute(string name, string defaultValue)
		{
			return getAttribute(name) ?? defaultValue;
		}

		/// <summary>
		/// null when the attribute is absent or empty.
		/// </summary>
		public string getNonEmptyAttribute(string name)
		{
			string value = getAttribute(name);
			return string.IsNullOrEmpty(value) ? null : value;
		}

		public bool hasNonEmptyAttribute(string name)
		{
			return getNonEmptyAttribute(name) != null;
		}

		public void putAttribute(string name, string value)
		{
			lock (sync)
			{
				loadAttributeRefs();
				attributes[name] = value;
			}
		}

		/// <summary>
		/// All attributes, stored ones in stored order first. This is the node's own dictionary:
		/// putAttribute changes it, and changing it changes the node.
		/// </summary>
		public Dictionary<string, string> fullAttributeAccess()
		{
			lock (sync)
			{
				loadAttributeRefs();
				if (attributeRefs.Count > 0)
				{
					Dictionary<string, string> all = new Dictionary<string, string>();
					foreach (KeyValuePair<string, int> a in attributeRefs)
					{
						all[a.Key] = attributes.ContainsKey(a.Key) ? attributes[a.Key] : plist.readStringRef(a.Value);
					}
					foreach (KeyValuePair<string, string> a in attributes)
					{
						all[a.Key] = a.Value;
					}
					attributes = all;
					attributeRefs.Clear();
				}
				return attributes;
			}
		}

		/// <summary>
		/// "1" is true; anything else, or no attribute, is false.
		/// </summary>
		public bool isEnabled(string name)
		{
			return getAttribute(name, "0").Equals("1");
		}

		/// <summary>
		/// "#RRGGBB" or "#AARRGGBB"; Color.Transparent when absent or empty.
		/// </summary>
		public Color getColor(string name)
		{
			string value = getNonEmptyAttribute(name);
			return value == null ? Color.Transparent : parseColor(value);
		}

		/// <summary>
		/// A gradient: colours separated by "," or ";". There are always two or more, a single
		/// colour is given twice (and an absent attribute gives Transparent twice).
		/// </summary>
		public Color[] getColors(string name)
		{
			string value = getNonEmptyAttribute(name);
			if (value == null)
			{
				return new Color[] { Color.Transparent, Color.Transparent };
			}
			string[] values = value.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
			Color[] colors = new Color[Math.Max(2, values.Length)];
			for (int i = 0; i < colors.Length; i++)
			{
				colors[i] = parseColor(values[Math.Min(i, values.Length - 1)]);
			}
			return colors;
		}

		private static Color parseColor(string value)
		{
			string hex = value.Trim().TrimStart('#');
			uint argb = Convert.ToUInt32(hex, 16);
			if (hex.Length == 6)
			{
				argb |= 0xFF000000;
			}
			return new Color(unchecked((int)argb));
		}

		public XmlNode[] getChildren()
		{
			lock (sync)
			{
				return loadChildren().ToArray();
			}
		}

		/// <summary>
		/// null when there is no child at index.
		/// </summary>
		public XmlNode getChild(int index)
		{
			lock (sync)
			{
				List<XmlNode> list = loadChildren();
				return index >= 0 && index < list.Count ? list[index] : null;
			}
		}

		public IEnumerator<XmlNode> GetEnumerator()
		{
			return ((IEnumerable<XmlNode>)getChildren()).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
