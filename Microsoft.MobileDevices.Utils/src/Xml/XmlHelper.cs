/*
 * Converts objects to and from XML by reflection. Serialize builds an element named after the
 * object's type: strings and convertible value types become text, arrays become one child per
 * element, and other objects become one child per field or property that ShouldSerialize accepts.
 * Deserialize reverses this. It skips leading comments and follows a File attribute to another
 * document. Then it chooses enum parsing, type conversion, array filling, string copying or object
 * creation by the target type, matching child element names to member names. Null members and
 * empty arrays write no element, so on reading, those members keep the values the parameterless
 * constructor sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Xml;
using System.Xml.Serialization;
using System.Reflection;

namespace Microsoft.MobileDevices.Utils.Xml
{
    public class XmlHelper
    {
        private const string fileTag = "File";

        private XmlHelper()
        {
        }

        public static void Serialize(string fileName, object obj)
        {
            XmlDocument doc = new XmlDocument();
            XmlNode node = Serialize(doc, obj);
            doc.AppendChild(node);
            doc.Save(fileName);
        }

        public static XmlNode Serialize(XmlDocument doc, object obj)
        {
            // The root element takes the runtime type's short name, so an object of class Config
            // becomes a Config element.
            return SerializeRecursive(doc, obj, obj.GetType().Name);
        }

        public static String Serialize(object obj)
        {
            XmlDocument doc = new XmlDocument();
            XmlNode node = Serialize(doc, obj);
            // The node is created by doc but never attached to it; OuterXml still renders the
            // whole subtree.
            return node.OuterXml;
        }

        public static object Deserialize(Type type, string fileName)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, loading does not fetch external resources such as DTDs.
            doc.XmlResolver = null;
            doc.Load(fileName);
            // The root element is taken, past any declaration or comments.
            return Deserialize(type, doc.DocumentElement);
        }

        public static object Deserialize(Type type, XmlNode node)
        {
            // Leading comment siblings are stepped over, so a caller may pass a document's first
            // child even when it is a comment.
            while (node.NodeType == XmlNodeType.Comment)
            {
                node = node.NextSibling;
            }
            XmlNode file;

            // A File attribute redirects the read: the element's own content is ignored and the
            // object is loaded from the named file, which may itself redirect again.
            if ((file = node.Attributes[fileTag]) != null)
            {
                return Deserialize(type, file.InnerText);
            }

            object returnObject;

            // Enums are value types that also implement IConvertible, so this test must come
            // before the conversion branch.
            if (type.IsEnum)
            {
                returnObject = StringToEnum(type, node.InnerText);
            }
            else if (type.IsValueType && Misc.ImplementsInterface(type, typeof(IConvertible)))
            {
                // The text is parsed by Convert.ChangeType with no format provider; for example,
                // "42" read as Int32 gives 42.
                returnObject = Convert.ChangeType(node.InnerText, type, null);
            }
            else if (type.IsArray)
            {
                Type elementType = GetTypeOfElement(type);
                // One array slot per child element; comments and other nodes take none.
                Array array = Array.CreateInstance(elementType, node.SelectNodes("*").Count);
                int index = 0;

                foreach (XmlNode child in node.SelectNodes("*"))
                {
                    object childObject = Deserialize(elementType, child);
                    array.SetValue(childObject, index++);
                }

                returnObject = array;
            }
            else if (type == typeof(System.String))
            {
                returnObject = node.InnerText;
            }
            else
            {
                // The type must have a public parameterless constructor; members with no matching
                // child element keep whatever it sets.
                returnObject = Activator.CreateInstance(type);

                foreach (XmlNode child in node.SelectNodes("*"))
                {
                    // The element name must equal the member name exactly; an unknown name reaches
                    // the ArgumentException below.
                    MemberInfo[] members = type.GetMember(child.Name);
                    // When GetMember returns several members with that name, only the first is
                    // used.
                    MemberInfo m = members.Length > 0 ? members[0] : null;
                    MemberTypes mType = m != null ? m.MemberType : MemberTypes.Custom;
                    FieldInfo field = null;
                    PropertyInfo prop = null;
                    Type t;
                    if (mType == MemberTypes.Field)
                    {
                        field = (FieldInfo)m;
                        t = field.FieldType;
                    }
                    else if (mType == MemberTypes.Property)
                    {
                        prop = (PropertyInfo)m;
                        t = prop.PropertyType;
                    }
                    else
                    {
                        throw new ArgumentException("Xmlhelper.Deserialize() property or field named: " +
                            child.Name + " not found", "type");
                    }
                    // The child is parsed before the member filter runs, so text under an ignored
                    // or read-only member is still converted, and a parse failure throws even
                    // though the value would be discarded.
                    object fieldObject = Deserialize(t, child);

                    if (mType == MemberTypes.Field && ShouldDeserialize(field))
                    {
                        field.SetValue(returnObject, fieldObject);
                    }
                    else if (mType == MemberTypes.Property && ShouldDeserialize(prop))
                    {
                        prop.SetValue(returnObject, fieldObject, null);
                    }

                }

            }

            return returnObject;
        }

        /// <summary>
        /// Builds the assembly-qualified array name and removes its first "[]". For example,
        /// "Ns.Item[], Asm, Version=…" becomes "Ns.Item, Asm, Version=…", which Type.GetType
        /// resolves to the element type.
        /// </summary>
        private static Type GetTypeOfElement(Type type)
        {
            string s = type.FullName + ", " + type.Assembly.GetName().FullName;
            int index = s.IndexOf("[]");
            s = s.Remove(index, 2);
            return Type.GetType(s);
        }

        private static XmlNode SerializeRecursive(XmlDocument doc, object obj, string name)
        {
            XmlNode node = null;
            if (obj != null)
            {
                Type type = obj.GetType();
                node = doc.CreateElement(name);

                // Enums pass this test too, so they are written as their member name, which
                // StringToEnum reads back.
                if ((type.IsValueType && Misc.ImplementsInterface(type, typeof(IConvertible))) ||
                    type == typeof(String))
                {
                    node.InnerText = obj.ToString();
                }
                else if (type == typeof(ArrayList))
                {
                    throw new ArgumentException("ArrayList is not supported for serialization, use [] in stead");
                }
                else if (type.BaseType == typeof(Array))
                {
                    Array array = (Array)obj;
                    Type elemType = GetTypeOfElement(type);
                    if (array.Length == 0)
                    {
                        node = null;
                    }
                    else
                    {
                        foreach (object elem in array)
                        {
                            // Children are named after the lower-cased element type, so Int32[]
                            // yields int32 elements; Deserialize ignores these names for arrays
                            // and uses only their order.
                            string elemName = elemType.Name.ToLower();
                            if (elemType.IsValueType || elemType == typeof(String))
                            {
                                elemName = elemName.ToLower();
                            }

                            XmlNode child = SerializeRecursive(node.OwnerDocument, elem, elemName);
                            node.AppendChild(child);
                        }
                    }
                }
                else
                {
                    // Fields are written before properties, but reading matches children by name,
                    // so this order does not affect round trips.
                    FieldInfo[] fields = type.GetFields();
                    foreach (FieldInfo fieldInfo in fields)
                    {
                        if (ShouldSerialize(fieldInfo))
                        {
                            object fieldObj = fieldInfo.GetValue(obj);
                            XmlNode child = SerializeRecursive(node.OwnerDocument, fieldObj, fieldInfo.Name);

                            if (child != null)
                            {
                                node.AppendChild(child);
                            }
                        }
                    }

                    PropertyInfo[] props = type.GetProperties();
                    foreach (PropertyInfo prop in props)
                    {
                        if (ShouldSerialize(prop))
                        {
                            object propObj = prop.GetValue(obj, null);
                            XmlNode child = SerializeRecursive(node.OwnerDocument, propObj, prop.Name);

                            if (child != null)
                            {
                                node.AppendChild(child);
                            }
                        }
                    }
                }


            }

            return node;
        }

        /// <summary>
        /// A property is skipped unless it has both a getter and a setter, a readonly field is
        /// skipped, and otherwise the member is skipped only if it carries exactly
        /// XmlIgnoreAttribute, because GetType is compared with ==.
        /// </summary>
        private static bool ShouldSerialize(MemberInfo member)
        {
            bool ret = true;

            if (member.MemberType == MemberTypes.Property &&
                (!((PropertyInfo)member).CanRead || !((PropertyInfo)member).CanWrite))
            {
                ret = false;
            }
            else if (member.MemberType == MemberTypes.Field && ((FieldInfo)member).IsInitOnly)
            {
                ret = false;
            }
            else
            {
                object[] attribs = member.GetCustomAttributes(false);
                foreach (object attrib in attribs)
                {
                    if (attrib.GetType() == typeof(XmlIgnoreAttribute))
                    {
                        ret = false;
                        break;
                    }
                }
            }

            return ret;
        }

        private static bool ShouldDeserialize(MemberInfo member)
        {
            // Reading and writing share one filter, so the members written are the ones that can
            // be read back.
            return ShouldSerialize(member);
        }

        /// <summary>
        /// Tries underlying values 0 to 999 and returns the first defined one whose name equals the
        /// text, comparing case-sensitively. For TestScenario, "Filename" matches at 1. Names
        /// outside that range, and combined flag values, reach the ArgumentException.
        /// </summary>
        public static object StringToEnum(Type type, string value)
        {
            for (int i = 0; i < 1000; i++) // a little hack since the api seems broken.
            {
                if (Enum.IsDefined(type, Enum.ToObject(type, i)))
                {
                    object o = Enum.ToObject(type, i);
                    if (value == o.ToString())
                    {
                        return o;
                    }
                }
            }
            throw new ArgumentException("invalid enum: " + value, "value");
        }


    }
}
