using System;
using System.Collections.Generic;
using System.Xml;
using System.Collections;
using System.Reflection;
using Microsoft.MobileDevices.Utils.Xml;

namespace Microsoft.MobileDevices.Utils
{
    /// <summary>
    /// Extending XmlDocument
    /// </summary>
    public class XmlDocumentEx : XmlDocument
    {
        /// <summary>
        /// Path used by the parameterless Load and Save; null until set through the constructor or
        /// FileName, and both then fail.
        /// </summary>
        private string filename; // file to read/write XML document

        /// <summary>
        /// default constructor
        /// </summary>
        public XmlDocumentEx()
        {
        }

        /// <summary>
        /// Create XML DOM with filename
        /// </summary>
        /// <param name="filename">file to read/write XML document</param>
        public XmlDocumentEx(string filename)
        {
            this.filename = filename;
        }

        /// <summary>
        /// Create Root Node
        /// </summary>
        /// <param name="rootname">node name</param>
        /// <returns>return new created node</returns>
        public XmlNode CreateRoot(string rootname)
        {
            // The document accepts only one element child, so calling this on a document that
            // already has a root element throws.
            XmlNode newNode = CreateElement(rootname);
            this.AppendChild(newNode);

            return newNode;
        }

        /// <summary>
        /// Insert Node under parent Node<c>parentNode</c>
        /// with node name<c>name</c>
        /// </summary>
        /// <param name="parentNode">parent node</param>
        /// <param name="name">node name</param>
        /// <returns>return new created node</returns>
        public XmlNode AddNode(XmlNode parentNode, string name)
        {
            XmlNode newNode = CreateElement(name);
            parentNode.AppendChild(newNode);

            return newNode;
        }

        /// <summary>
        /// Insert Node under parent Node<c>parentNode</c>
        /// with node name<c>name</c>
        /// </summary>
        /// <param name="parentNode">parent node</param>
        /// <param name="name">node name</param>
        /// <param name="val">node value</param>
        /// <returns>return new created node</returns>
        public XmlNode AddNode(XmlNode parentNode, string name, string val)
        {
            XmlNode newNode = this.AddNode(parentNode, name);
            newNode.InnerText = val;

            return newNode;
        }

        /// <summary>
        /// Insert Node under root Node with node name<c>name</c>
        /// </summary>
        /// <param name="name">node name</param>
        /// <returns>return new created node</returns>
        public XmlNode AddNodeToRoot(string name)
        {
            XmlNode newNode = CreateElement(name);
            // The new node goes under the root element, past any declaration or comment; it
            // throws on an empty document.
            this.DocumentElement.AppendChild(newNode);

            return newNode;
        }

        /// <summary>
        /// Insert Node under root Node with node name<c>name</c>
        /// and value<c>val</c>
        /// </summary>
        /// <param name="name">node name</param>
        /// <param name="val">node value</param>
        /// <returns>return new created node</returns>
        public XmlNode AddNodeToRoot(string name, string val)
        {
            XmlNode newNode = this.AddNodeToRoot(name);
            newNode.InnerText = val;

            return newNode;
        }
        
        /// <summary>
        /// Append a node with node name<c>name</c>to the end of the list of child nodes
        /// of the XmlDocument
        /// </summary>
        /// <param name="name">node name</param>
        /// <returns>return new created node</returns>
        public XmlNode AppendNode(string name)
        {
            XmlNode newNode = CreateElement(name);
            // Same rule as CreateRoot: a second element child of the document throws, so this only
            // suits a document without a root yet.
            this.AppendChild(newNode);
            
            return newNode;
        }

        /// <summary>
        /// Append a node with node name<c>name</c> value <c>val</c>
        /// to the end of the list of child nodes
        /// of the XmlDocument
        /// </summary>
        /// <param name="name">node name</param>
        /// <returns>return new created node</returns>
        public XmlNode AppendNode(string name, string val)
        {
            XmlNode newNode = this.AppendNode(name);
            newNode.InnerText = val;
            
            return newNode;
        }


        /// <summary>
        /// get XmlElements with specific attributes values
        /// </summary>
        /// <param name="root">node to search</param>
        /// <param name="tagName">node tag name</param>
        /// <param name="attributes">xml attributes, it is read-only so that
        /// it can not be created by new XmlAttributeCollection</param>
        /// <returns>array of XmlElements if any</returns>
        public XmlElement[] GetElementsByAttributes(XmlElement root,
            string tagName, XmlAttributeCollection attributes)
        {
            // Matching elements are gathered here; with null or empty attributes the search is
            // skipped and an empty array is returned.
            ArrayList elemList = new ArrayList();

            // use root document if parameter root is null
            if (null == root)
            {
                // A null root falls back to the document element; if the document has no root, the
                // next call throws.
                root = this.DocumentElement;
            }

            if (null != attributes && 0 < attributes.Count)
            {
                // GetElementsByTagName searches all descendants, not only direct children of root,
                // and the cast below assumes every hit is an element.
                XmlNodeList result = root.GetElementsByTagName(tagName);
                for (int i = 0; i < result.Count; i++)
                {
                    XmlElement tmp = (XmlElement)result.Item(i);
                    // Only attribute values are compared, not names, so an element with attributes
                    // a="1" b="2" matches a filter with x="2" y="1".
                    if (AttributesMatch(tmp.Attributes, attributes))
                    {
                        elemList.Add(tmp);
                    }
                }
            }

            XmlElement[] elemArray = new XmlElement[elemList.Count];
            Array.Copy(elemList.ToArray(), 0, elemArray, 0, elemArray.Length);

            return elemArray;
        }

        /// <summary>
        /// Compares two XmlAttributeCollection, and return result
        /// a1 and a2 do not need to have the same attribute name,
        /// only need both to contain same attribute value
        /// </summary>
        /// <param name="a1">1st XmlAttributeCollection</param>
        /// <param name="a2">2nd XmlAttributeCollection</param>
        /// <returns>true if both are equal</returns>
        public bool AttributesMatch(XmlAttributeCollection a1, XmlAttributeCollection a2)
        {
            // Two null collections count as a match; the loops below only run when both are
            // present.
            bool ret = true; 
            bool singleCheck = false;

            // do not match if only one of them is null
            if (null != a1 && null == a2 || null == a1 && null != a2)
            {
                ret = false;
            }
            else if (null != a1 && null != a2)
            {
                IEnumerator enum1 = a1.GetEnumerator();
                IEnumerator enum2 = a2.GetEnumerator();

                // see if attributes in a1 exist in a2
                while (enum1.MoveNext())
                {
                    singleCheck = false;
                    // Reset is needed because the inner enumerator was left at the break or end by
                    // the previous outer pass.
                    enum2.Reset();
                    while (enum2.MoveNext())
                    {
                        XmlAttribute tmp1 = (XmlAttribute)enum1.Current;
                        XmlAttribute tmp2 = (XmlAttribute)enum2.Current;
                        if (tmp1.Value.Equals(tmp2.Value))
                        {
                            singleCheck = true;
                            break;
                        }
                    }
                    // Any value in a1 with no equal value in a2 clears the result for good;
                    // matching is set-like, so duplicates are not counted.
                    ret &= singleCheck;
                }

                // see if attributes in a2 exist in a1
                enum1.Reset();
                enum2.Reset();
                // The reverse pass catches values that exist only in a2, for example a1 = {"1"}
                // against a2 = {"1","2"}.
                while (enum2.MoveNext())
                {
                    singleCheck = false;
                    enum1.Reset();
                    while (enum1.MoveNext())
                    {
                        XmlAttribute tmp1 = (XmlAttribute)enum1.Current;
                        XmlAttribute tmp2 = (XmlAttribute)enum2.Current;
                        if (tmp1.Value.Equals(tmp2.Value))
                        {
                            singleCheck = true;
                            break;
                        }
                    }
                    ret &= singleCheck;
                }
            }

            return ret;
        }

        /// <summary>
        /// Load XML document
        /// </summary>
        public void Load()
        {
            // Null resolver stops the load from fetching external DTDs or entities referenced by
            // the file.
            this.XmlResolver = null;
            base.Load(this.filename);
        }

        /// <summary>
        /// Save XML document
        /// </summary>
        public void Save()
        {
            base.Save(this.filename);
        }

        /// <summary>
        /// Add XML attribute to a XML node
        /// </summary>
        /// <param name="node">XML node</param>
        /// <param name="name">attribute name</param>
        /// <param name="val">attribute value</param>
        public void AddAttribute(XmlNode node, string name, object val)
        {
            // SetNamedItem replaces an attribute of the same name, so adding twice keeps only the
            // last value.
            XmlNode newNode = CreateNode(XmlNodeType.Attribute, name, null);
            // val must not be null, since ToString is called on it.
            newNode.Value = val.ToString();
            node.Attributes.SetNamedItem(newNode);
        }

        /// <summary>
        /// Get attribute value from a xml node
        /// </summary>
        /// <param name="node">XML node</param>
        /// <param name="name">attribute name</param>
        public string GetAttribute(XmlNode node, string name)
        {
            // Throws when the attribute is missing, because GetNamedItem then returns null.
            return node.Attributes.GetNamedItem(name).InnerText;
        }

        /// <summary>
        /// Compare contents of two XmlDocumentEx objects
        /// </summary>
        /// <param name="xmlDoc">XmlDocumentEx object to compare</param>
        /// <returns>True if equal, false if not</returns>
        public bool ContentsEquals(XmlDocumentEx xmlDoc)
        {
            return this.ContentsEquals(xmlDoc, false);
        }

        /// <summary>
        /// Compare contents of two XmlDocumentEx objects
        /// </summary>
        /// <param name="xmlDoc">XmlDocumentEx object to compare</param>
        /// <param name="doStructuralEquivilanceCheck">Does check of recursive node contents, with ordering independance</param>
        /// <returns>True if equal, false if not</returns>
        public bool ContentsEquals(XmlDocumentEx xmlDoc, bool doStructuralEquivilanceCheck)
        {
            bool ret = false;
            XmlNode node1 = this.DocumentElement;
            XmlNode node2 = xmlDoc.DocumentElement;

            if (node1.HasChildNodes && node2.HasChildNodes)
            {
                ret = true;
                if (!node1.ChildNodes.Count.Equals(node2.ChildNodes.Count))
                {
                    ret = false;
                }
                else
                {
                    for (int i = 0; i < node1.ChildNodes.Count; i++)
                    {
                        // The quick check is order-sensitive: children are paired by index, so the
                        // same children in a different order fail here and only pass through the
                        // structural check.
                        if (!node1.ChildNodes[i].OuterXml.Equals(node2.ChildNodes[i].OuterXml) ||
                            !node1.ChildNodes[i].InnerText.Equals(node2.ChildNodes[i].InnerText))
                        {
                            ret = false;
                            break;
                        }
                    }
                }
            }
            else if (!node1.HasChildNodes && !node2.HasChildNodes && node1.OuterXml.Equals(node2.OuterXml))
            {
                ret = true;
            }
            
            if (!ret)
            {
                if (doStructuralEquivilanceCheck)
                {
                    // Prefixes and xmlns attributes are rewritten on copies, so neither document
                    // is changed by a structural comparison.
                    node1 = node1.CloneNode(true);
                    node2 = node2.CloneNode(true);
                    this.ContentsEqualsUnpackNamespaces(node1);
                    this.ContentsEqualsUnpackNamespaces(node2);

                    ret = this.ContentsEqualsRecursiveNodeComparison(node1, node2);
                }
            }

            return ret;
        }

        /// <summary>
        /// Compare two strings including case where they are null to
        /// determine if they are the same or not.
        /// </summary>
        /// <param name="str1">First string to compare, may be null.</param>
        /// <param name="str2">Second string to compare, may be null.</param>
        /// <returns>True if strings are equal or are both null.</returns>
        private bool StringsEqual(string str1, string str2)
        {
            if (str1 == null && str2 == null)
            {
                return true;
            }

            if (str1 != null && str2 != null && str1.Equals(str2))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Neutralizes the namespace valid Prefixes. By making the node a
        /// default namespace (by removing the prefix) we are better
        /// able to ignore the namespace designations and get directly
        /// at the element content.
        /// All xmlns:* attributes are removed and the namespace of a
        /// prefixed node is set as its default namespace.
        /// </summary>
        /// <param name="xmlNode">Node to modify to remove all namespace prefixes including that applied to the node.</param>
        private void ContentsEqualsUnpackNamespaces(XmlNode xmlNode)
        {
            if (xmlNode.HasChildNodes)
            {
                foreach (XmlNode childNode in xmlNode.ChildNodes)
                {
                    // Children are processed first, so they can still resolve their prefixes
                    // against xmlns declarations on this node before those are removed below.
                    this.ContentsEqualsUnpackNamespaces(childNode);
                }
            }

            if (xmlNode.Prefix != null && !String.IsNullOrEmpty(xmlNode.Prefix))
            {
                // apply the attribute to the current node
                // since this is unconditionaly applied, clobbering an existing xmlns is acceptable
                XmlAttribute namespaceAttribute = xmlNode.OwnerDocument.CreateAttribute("xmlns");
                // The URI is resolved while the prefix is still set; clearing the prefix first
                // would lose the lookup.
                namespaceAttribute.Value = xmlNode.GetNamespaceOfPrefix(xmlNode.Prefix);
                xmlNode.Attributes.Append(namespaceAttribute);
                xmlNode.Prefix = "";
            }

            // remove any xmlns attributes
            if (xmlNode.Attributes != null)
            {
                ArrayList removeAttributes = new ArrayList();
                // Attributes are gathered into a list first because removing them while looping
                // over the collection would break the enumeration.
                foreach (XmlAttribute attr in xmlNode.Attributes)
                {
                    // Only prefixed declarations (xmlns:x) match here; the unprefixed xmlns
                    // attribute added above has an empty prefix and stays.
                    if (attr.Prefix.Equals("xmlns", StringComparison.OrdinalIgnoreCase))
                    {
                        removeAttributes.Add(attr);
                    }
                }
                
                if (removeAttributes.Count > 0)
                {
                    foreach (object attr in removeAttributes)
                    {
                        xmlNode.Attributes.Remove((XmlAttribute) attr);
                    }
                }
            }
        }

        /// <summary>
        /// Check XML node contents for equivilance of a single node.
        /// </summary>
        /// <param name="xmlNode1">First node to compare</param>
        /// <param name="xmlNode2">Second node to compare</param>
        /// <returns>True if the nodes are equal and contain the same child nodes.</returns>
        private bool ContentsEqualsSingleNode(XmlNode xmlNode1, XmlNode xmlNode2)
        {
            bool ret = true;

            if (!xmlNode1.LocalName.Equals(xmlNode2.LocalName))
            {
                ret = false;
            }

            if (!xmlNode1.NamespaceURI.Equals(xmlNode2.NamespaceURI))
            {
                ret = false;
            }

            if (xmlNode1.Attributes != null)
            {
                // With equal counts, each attribute must have its match by name and value.
                if (xmlNode2.Attributes != null && xmlNode1.Attributes.Count.Equals(xmlNode2.Attributes.Count))
                {
                    foreach (XmlAttribute attribute in xmlNode1.Attributes)
                    {
                        XmlAttribute other = xmlNode2.Attributes[attribute.LocalName, attribute.NamespaceURI];
                        if (other == null || !other.Value.Equals(attribute.Value))
                        {
                            ret = false;
                        }
                    }
                }
                else
                {
                    // 1 has attributes, 2 does NOT or differnt attribute counts
                    ret = false;
                }
            }
            else
            {
                if (xmlNode2.Attributes != null)
                {
                    // 1 does not have attributes 2 has them fail
                    ret = false;
                }
            }

            // Only child counts are checked here; the children themselves are compared by the
            // recursive caller.
            if (xmlNode1.HasChildNodes ^ xmlNode2.HasChildNodes)
            {
                // xor -true if one, but not both, child nodes != false
                ret = false;
            }
            else
            {
                if (xmlNode1.HasChildNodes && xmlNode2.HasChildNodes)
                {
                    // both have child nodes - make sure the counts match
                    if (!xmlNode1.ChildNodes.Count.Equals(xmlNode2.ChildNodes.Count))
                    {
                        ret = false;
                    }
                }
                else
                {
                    // neither has child nodes - test for innertext
                    if (!xmlNode1.InnerText.Equals(xmlNode2.InnerText))
                    {
                        ret = false;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Check XML document contents for equivilance on a node by node basis.
        /// </summary>
        /// <param name="xmlNode1">First node to compare</param>
        /// <param name="xmlNode2">Second node to compare</param>
        /// <returns>True if the nodes are equal and contain the same child nodes.</returns>
        private bool ContentsEqualsRecursiveNodeComparison(XmlNode xmlNode1, XmlNode xmlNode2)
        {
            bool retSingle = this.ContentsEqualsSingleNode(xmlNode1, xmlNode2);

            if (retSingle)
            {
                if (xmlNode1.HasChildNodes != xmlNode2.HasChildNodes)
                {
                    retSingle = false;
                }
                else
                {
                    // make sure both have child nodes, 
                    // we can walk this node because we just checked
                    // that both have child nodes. now compare child nodes
                    if (xmlNode1.HasChildNodes)
                    {
                        // Each child of node1 needs some equal child in node2, in any position;
                        // this costs quadratic time per level and re-checks whole subtrees.
                        foreach (XmlNode childNode1 in xmlNode1.ChildNodes)
                        {
                            bool childNodeFoundInList = false;
                            foreach (XmlNode childNode2 in xmlNode2.ChildNodes)
                            {
                                if (this.ContentsEqualsRecursiveNodeComparison(childNode1, childNode2))
                                {
                                    childNodeFoundInList = true;
                                    break;
                                }
                            }

                            if (!childNodeFoundInList)
                            {
                                retSingle = false;
                                break;
                            }
                        }

                        // now check if any in xmlNode2 are not in xmlNode1
                        foreach (XmlNode childNode2 in xmlNode2.ChildNodes)
                        {
                            bool childNodeFoundInList = false;
                            foreach (XmlNode childNode1 in xmlNode1.ChildNodes)
                            {
                                if (this.ContentsEqualsRecursiveNodeComparison(childNode1, childNode2))
                                {
                                    childNodeFoundInList = true;
                                    break;
                                }
                            }

                            if (!childNodeFoundInList)
                            {
                                retSingle = false;
                                break;
                            }
                        }

                    }
                }
            }

            return retSingle;
        }

        /// <summary>
        /// Compare contents of two XmlDocumentEx objects, with a check of
        /// recursive node contents independent of ordering
        /// </summary>
        /// <param name="xmlDoc">XmlDocumentEx object to compare</param>
        /// <returns>True if equal, false if not</returns>
        public bool ContentsEqualsUsingNodeComparison(XmlDocumentEx xmlDoc)
        {
            return this.ContentsEquals(xmlDoc, true);
        }

        /// <summary>
        /// Get/set for xml file name
        /// </summary>
        public string FileName
        {
            get { return filename; }
            set { this.filename = value; }
        }

        /// <summary>
        /// Flat, one-level form: every public field and property becomes a child element holding
        /// its ToString text, and null becomes empty text.
        /// </summary>
        public XmlNode Serialize(object obj)
        {

            Type type = obj.GetType();
            XmlNode node = this.CreateElement(type.Name);                     

            FieldInfo[] fields = type.GetFields();
            object tmpObj = null;
            foreach (FieldInfo field in fields)
            {
                string name = field.Name;
                tmpObj = field.GetValue(obj);
                XmlNode tmpNode = this.CreateElement(name);
                if (tmpObj == null)
                {
                    tmpObj = "";
                }
                tmpNode.InnerText = tmpObj.ToString();
                node.AppendChild(tmpNode);
            }

            // Indexed properties would throw in GetValue, because no index arguments are passed.
            PropertyInfo[] props = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo prop in props)
            {
                string name = prop.Name;
                tmpObj = prop.GetValue(obj, null);
                XmlNode tmpNode = this.CreateElement(name);
                if (tmpObj == null)
                {
                    tmpObj = "";
                }
                tmpNode.InnerText = tmpObj.ToString();
                node.AppendChild(tmpNode);
            }

            return node;
        }
    }
}
