/*
 * Extends XmlDocument with helpers for building, reading and comparing documents, and keeps a file
 * name for the parameterless Load and Save. The Add and Append helpers create elements or
 * attributes in this document, attach them and return the new node so calls can be chained.
 * GetElementsByAttributes filters elements by attribute values through AttributesMatch.
 * ContentsEquals first compares the two document elements' children by their serialized text. When
 * asked, it falls back to a structural check that strips namespace prefixes from deep copies and
 * matches nodes recursively, ignoring child order. Serialize writes an object's public fields and
 * properties as children of a new, unattached element.
 */
namespace Microsoft.MobileDevices.Utils
{
	using System;
	using System.Collections;
	using System.Reflection;
	using System.Windows.Forms;
	using System.Xml;

	/// <summary>
	/// This class wraps up the XmlDocument from the XML API and provides
	/// functionality to make it more like the System.Collections.Hashtable
	/// class for saving and retrieving elements and attributes within the
	/// document.
	/// </summary>
	public class XmlDocumentEx : XmlDocument 
	{
        /// <summary>
        /// Path used by the parameterless Load and Save; it stays null until the constructor or
        /// FileName supplies it.
        /// </summary>
        private string filename;

		public XmlDocumentEx() : base()
		{
		}

        public XmlDocumentEx(string filename) : this()
		{
            this.filename = filename;
		}

        /// <summary>
        /// Appends to the document itself. XmlDocument allows only one document element, so a
        /// second call throws.
        /// </summary>
        public XmlNode CreateRoot(string rootname)
        {
            XmlElement root = this.CreateElement(rootname);
            this.AppendChild(root);

            return root; // for convenience
        }

        /// <summary>
        /// The child is created by this document, so parentNode must belong to this document as
        /// well.
        /// </summary>
        public XmlNode AddNode(XmlNode parentNode, string name)
        {
            XmlNode child = this.CreateElement(name);
            parentNode.AppendChild(child);

            return child; // for convenience
        }

        /// <summary>
        /// val becomes the whole text content of the new element.
        /// </summary>
        public XmlNode AddNode(XmlNode parentNode, string name, string val)
        {
            XmlNode child = this.AddNode(parentNode, name);
            child.InnerText = val;

            return child; // for convenience
        }

        public XmlNode AddNodeToRoot(string name)
        {
            // Create a new node as a child of the root's document element
            XmlElement newElem = this.CreateElement(name);
            // Appends under the document element, so a root must exist first; an XML
            // declaration or comment ahead of it is passed over.
            this.DocumentElement.AppendChild(newElem);

            return newElem; // for convenience
        }

        public XmlNode AddNodeToRoot(string name, string val)
        {
            XmlNode newElem = this.AddNodeToRoot(name);
            newElem.InnerText = val;

            return newElem; // for convenience
        }

        /// <summary>
        /// Has the same effect as CreateRoot: the element is appended at document level, so this
        /// works only while the document has no root element.
        /// </summary>
        public XmlNode AppendNode(string name)
        {
            XmlNode node = this.CreateElement(name);
            this.AppendChild(node);

            return node; // for convenience
        }

        public XmlNode AppendNode(string name, string val)
        {
            XmlNode node = this.AppendNode(name);
            node.InnerText = val;

            return node; // for convenience
        }

        /// <summary>
        /// Returns elements named tagName under root whose attribute values match those in
        /// attributes; root itself is not included, only its descendants. A null root means the
        /// document element. Null or empty attributes give an empty array rather than every element
        /// with that tag.
        /// </summary>
        public XmlElement[] GetElementsByAttributes(XmlElement root, string tagName, XmlAttributeCollection attributes)
        {
            ArrayList list = new ArrayList();

            if (null == root)
            {
                root = this.DocumentElement;
            }

            if (null != attributes && 0 < attributes.Count)
            {
                // GetElementsByTagName searches all descendants of root, and "*" matches every
                // element.
                XmlNodeList nodes = root.GetElementsByTagName(tagName);

                for (int i = 0; i < nodes.Count; i++)
                {
                    XmlElement node = (XmlElement)nodes.Item(i);

                    // Matching is by attribute values alone, as AttributesMatch does it.
                    if (true == AttributesMatch(node.Attributes, attributes))
                    {
                        list.Add(node);
                    }
                }
            }

            // Copies the ArrayList into a typed array; an empty list yields a zero-length array,
            // never null.
            XmlElement[] rVal = new XmlElement[list.Count];
            Array.Copy(list.ToArray(), 0, rVal, 0, rVal.Length);

            return rVal;
        }

        /// <summary>
        /// Treats each collection as a set of attribute values, ignoring names and counts. Every
        /// value in a1 must occur in a2, and every value in a2 must occur in a1. For example,
        /// {x="1", y="2"} matches {b="2", a="1"}, and {a="1", b="1"} matches {c="1"}. Two null
        /// collections match; one null and one non-null do not.
        /// </summary>
        public bool AttributesMatch(XmlAttributeCollection a1, XmlAttributeCollection a2)
        {
            bool retVal = true;
            bool isFound = false;

            if (a1 == null ^ a2 == null)
            {
                // test for one or the other being null.  XOR (^)
                retVal = false;
            }
            else if (a1 != null && a2 != null)
            {
                IEnumerator enum1 = a1.GetEnumerator();
                IEnumerator enum2 = a2.GetEnumerator();

                while (enum1.MoveNext())
                {
                    isFound = false;

                    // Restarts the inner scan for each outer attribute.
                    enum2.Reset();

                    while (enum2.MoveNext())
                    {
                        XmlAttribute attribute1 = (XmlAttribute)enum1.Current;
                        XmlAttribute attribute2 = (XmlAttribute)enum2.Current;

                        if (attribute1.Value.Equals(attribute2.Value))
                        {
                            isFound = true;
                            break;
                        }
                    }

                    // One unmatched value makes the result false, and later iterations cannot set
                    // it back to true.
                    retVal &= isFound;
                }

                // do it again the other way around
                enum1.Reset();
                enum2.Reset();

                while (enum2.MoveNext())
                {
                    isFound = false;

                    enum1.Reset();

                    while (enum1.MoveNext())
                    {
                        XmlAttribute attribute1 = (XmlAttribute)enum1.Current;
                        XmlAttribute attribute2 = (XmlAttribute)enum2.Current;

                        if (attribute1.Value.Equals(attribute2.Value))
                        {
                            isFound = true;
                            break;
                        }
                    }

                    retVal &= isFound;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Uses the stored filename, so FileName or the filename constructor must have supplied it
        /// first.
        /// </summary>
        public void Load()
        {
            this.Load(filename);
        }

        public void Save()
        {
            this.Save(filename);
        }

        /// <summary>
        /// SetNamedItem replaces an existing attribute of the same name. node must be an element of
        /// this document, and a null val throws NullReferenceException.
        /// </summary>
        public void AddAttribute(XmlNode node, string name, object val)
        {
            XmlNode attribute = this.CreateNode(XmlNodeType.Attribute, name, null);
            attribute.Value = val.ToString();
            node.Attributes.SetNamedItem(attribute);
        }

        public string GetAttribute(XmlNode node, string name)
        {
            // Throws NullReferenceException when the attribute is absent.
            return node.Attributes.GetNamedItem(name).InnerText;
        }

        public string FileName
        {
            get
            {
                return filename;
            }

            set
            {
                filename = value;
            }
        }

        //-------------------------------
        // TEST COMMANDS
        //-------------------------------
        public bool ContentsEquals(XmlDocumentEx xmlDoc)
        {
            // Runs only the textual comparison; the structural fallback is off.
            return this.ContentsEquals(xmlDoc, false);
        }
        
        // This method first uses a simple XML String comparison 
        // to check the content of both XML docs and if they don't 
        // match then it will check for a structural anomaly and 
        // try to match them that way.
        public bool ContentsEquals(XmlDocumentEx xmlDoc, bool doStructuralEquivilanceCheck)
        {
            // Stays false when exactly one document element has children, unless the structural
            // check below finds a match.
            bool isEqual = false;
            XmlNode xmlNode1 = this.DocumentElement;
            XmlNode xmlNode2 = xmlDoc.DocumentElement;

            // If both sets are made up of child nodes, i.e. are compound XML strings, then we an iterate through them
            if (xmlNode1.HasChildNodes && xmlNode2.HasChildNodes)
            {
                // With children on both sides, only the children are compared, pairwise by
                // position; the document elements' own names and attributes are not checked in
                // this branch.
                isEqual = true; // will flip it back to false if the Outer/InnerXML are not equal.

                if (xmlNode1.ChildNodes.Count != xmlNode2.ChildNodes.Count)
                {
                    isEqual = false;
                }
                else
                {
                    for (int i = 0; i < xmlNode1.ChildNodes.Count; i++)
                    {
                        // Both the markup and the text must agree, so a different attribute order
                        // or namespace prefix already fails this pass.
                        if (!xmlNode1.ChildNodes[i].OuterXml.Equals(xmlNode2.ChildNodes[i].OuterXml) ||
                            !xmlNode1.ChildNodes[i].InnerText.Equals(xmlNode2.ChildNodes[i].InnerText))
                        {
                            isEqual = false;
                            break;
                        }
                    }
                }
            }
            else if (!xmlNode1.HasChildNodes && !xmlNode2.HasChildNodes)
            {
                // Leaf roots are compared as whole markup, including their own names and
                // attributes.
                if (xmlNode1.OuterXml.Equals(xmlNode2.OuterXml))
                {
                    isEqual = true;
                }
            }

            // The structural check strips prefixes and xmlns attributes from copies, so neither
            // document is changed.
            if (!isEqual && doStructuralEquivilanceCheck)
            {
                xmlNode1 = xmlNode1.CloneNode(true);
                xmlNode2 = xmlNode2.CloneNode(true);
                ContentsEqualsUnpackNamespaces(xmlNode1);
                ContentsEqualsUnpackNamespaces(xmlNode2);
                // The structural result replaces the textual one.
                isEqual = ContentsEqualsRecursiveNodeComparison(xmlNode1, xmlNode2);
            }

            return isEqual;
        }

        /// <summary>
        /// Null-aware string equality: two nulls match, and a single null never matches.
        /// </summary>
        private bool StringsEqual(string str1, string str2)
        {
            if (null == str1 && null == str2)
            {
                return true; // they match because they are both null.
            }
            else
            {
                if (null != str1 && null != str2)
                {
                    if (str1.Equals(str2))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Works bottom-up over a cloned tree, handling children first. A prefixed node then gets a
        /// default xmlns attribute carrying its namespace URI and loses its prefix, and finally any
        /// xmlns:* declaration attributes are dropped. For example, &lt;a:item xmlns:a="u"/&gt;
        /// ends up with a plain xmlns="u" attribute and no prefix, while its namespace URI stays u.
        /// </summary>
        private void ContentsEqualsUnpackNamespaces(XmlNode xmlNode)
        {
            if (xmlNode.HasChildNodes)
            {
                foreach (XmlNode node in xmlNode.ChildNodes)
                {
                    ContentsEqualsUnpackNamespaces(node);
                }
            }

            if (!string.IsNullOrEmpty(xmlNode.Prefix))
            {
                // The namespace is read before the prefix is cleared, because GetNamespaceOfPrefix
                // needs the prefix still in place.
                XmlAttribute xmlns = xmlNode.OwnerDocument.CreateAttribute("xmlns");
                xmlns.Value = xmlNode.GetNamespaceOfPrefix(xmlNode.Prefix);
                xmlNode.Attributes.Append(xmlns);
                xmlNode.Prefix = "";
            }

            if (null != xmlNode.Attributes)
            {
                // The attributes are collected first and removed afterwards, so the collection is
                // not changed while it is being enumerated.
                ArrayList attributesToRemove = new ArrayList();

                foreach (XmlAttribute attr in xmlNode.Attributes)
                {
                    // Matches prefixed declarations such as xmlns:a. The unprefixed xmlns
                    // attribute added above has an empty prefix and is kept.
                    if (attr.Prefix.Equals("xmlns", StringComparison.OrdinalIgnoreCase))
                    {
                        attributesToRemove.Add(attr);
                    }
                }

                if (attributesToRemove.Count > 0)
                {
                    foreach (Object obj in attributesToRemove)
                    {
                        xmlNode.Attributes.Remove((XmlAttribute)obj);
                    }
                }
            }
        }

        /// <summary>
        /// Compares one node pair without recursing. It checks the local name, the namespace URI,
        /// the attributes by local name, namespace and value, and the child count, plus the inner
        /// text for leaves. Every check runs, and any failure leaves the result false.
        /// </summary>
        private bool ContentsEqualsSingleNode(XmlNode xmlNode1, XmlNode xmlNode2)
        {
            bool isMatch = true;

            if (!xmlNode1.LocalName.Equals(xmlNode2.LocalName))
            {
                isMatch = false;
            }

            if (!xmlNode1.NamespaceURI.Equals(xmlNode2.NamespaceURI))
            {
                isMatch = false;
            }

            if (null != xmlNode1.Attributes)
            {
                // Counts must be equal, and then each attribute must have its match by name and
                // value.
                if (null == xmlNode2.Attributes ||
                     !xmlNode1.Attributes.Count.Equals(xmlNode2.Attributes.Count))
                {
                    isMatch = false;
                }
                else
                {
                    foreach (XmlAttribute attribute in xmlNode1.Attributes)
                    {
                        // Looked up by name and namespace, so attribute order does not matter.
                        XmlAttribute other = xmlNode2.Attributes[attribute.LocalName, attribute.NamespaceURI];
                        if (null == other || !other.Value.Equals(attribute.Value))
                        {
                            isMatch = false;
                        }
                    }
                }
            }
            else if (null != xmlNode2.Attributes)
            {
                isMatch = false;
            }

            if (xmlNode1.HasChildNodes ^ xmlNode2.HasChildNodes)
            {
                // the test to see if only one of them has child nodes
                isMatch = false;
            }
            else if (xmlNode1.HasChildNodes && xmlNode2.HasChildNodes &&
                !xmlNode1.ChildNodes.Count.Equals(xmlNode2.ChildNodes.Count))
            {
                // test to see if both have child nodes and the number of them match
                isMatch = false;
            }
            else if (!xmlNode1.HasChildNodes && !xmlNode2.HasChildNodes)
            {
                // now we are being more specific
                if (!xmlNode1.InnerText.Equals(xmlNode2.InnerText))
                {
                    isMatch = false;
                }
            }

            return isMatch;
        }

        /// <summary>
        /// Ignores child order: each child on one side must match, recursively, some child on the
        /// other. Matching is not one-to-one, so children [a, a, b] against [a, b, b] pass, because
        /// each node finds a partner. The cost grows with the product of the child counts at every
        /// level.
        /// </summary>
        private bool ContentsEqualsRecursiveNodeComparison(XmlNode xmlNode1, XmlNode xmlNode2)
        {
            bool isMatch = ContentsEqualsSingleNode(xmlNode1, xmlNode2);

            // if they both match, proceed to the children
            // and test them the same way.  Yes this is
            // very expensive.
            if (isMatch)
            {
                if (xmlNode1.HasChildNodes != xmlNode2.HasChildNodes)
                {
                    isMatch = false;
                }
                else if (xmlNode1.HasChildNodes)
                {
                    foreach (XmlNode node1 in xmlNode1.ChildNodes)
                    {
                        bool isFound = false;
                        foreach (XmlNode node2 in xmlNode2.ChildNodes)
                        {
                            if (this.ContentsEqualsRecursiveNodeComparison(node1, node2))
                            {
                                isFound = true;
                                break;
                            }
                        }
                        if (!isFound)
                        {
                            isMatch = false;
                            break;
                        }
                    }
                    // if the above succeeded the size of the nodes match

                    foreach (XmlNode node2 in xmlNode2.ChildNodes)
                    {
                        bool isFound = false;

                        foreach (XmlNode node1 in xmlNode1.ChildNodes)
                        {
                            if (this.ContentsEqualsRecursiveNodeComparison(node1, node2))
                            {
                                isFound = true;
                                break;
                            }
                        }
                        if(!isFound)
                        {
                            isMatch = false;
                            break;
                        }
                    }
                }
            }
            return isMatch;
        }

        /// <summary>
        /// Same as ContentsEquals with the structural fallback enabled.
        /// </summary>
        public bool ContentsEqualsUsingNodeComparison(XmlDocumentEx xmlDoc)
        {
            return this.ContentsEquals(xmlDoc, true);
        }

        /// <summary>
        /// Builds an element named after the runtime type, with one child for each public field and
        /// then each public instance property. Each child holds the member's ToString text, so a
        /// field Count = 3 gives &lt;Count&gt;3&lt;/Count&gt;. Nested objects are not expanded
        /// beyond ToString, and the returned element is not attached, so the caller must append it.
        /// </summary>
        public XmlNode Serialize(object obj)
		{
            // This only serializes standard properties and fields in the object.
            // Collections need another mechanism to do the type of serialization.
			Type type = obj.GetType();
            XmlNode root = this.CreateElement(type.Name);

			// GetFields with no flags returns public fields, static ones included.
			FieldInfo[] fields = type.GetFields();
            object value = null;

			foreach (FieldInfo field in fields)
			{
                string name = field.Name;
                value = field.GetValue(obj);
                XmlNode node = this.CreateElement(name);

                // A null member becomes an empty element rather than being left out.
                if (null == value)
                {
                    value = "";
                }

                node.InnerText = value.ToString();
                root.AppendChild(node);
			}

            // Only public instance properties are taken; unlike the fields, static ones are
            // excluded.
            PropertyInfo[] properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);

			foreach (PropertyInfo property in properties)
			{
                string name = property.Name;
                value = property.GetValue(obj, null);
                XmlNode node = this.CreateElement(name);

                if (null == value)
                {
                    value = "";
                }

                node.InnerText = value.ToString();
                root.AppendChild(node);
            }

            return root;
		}
	}



}
