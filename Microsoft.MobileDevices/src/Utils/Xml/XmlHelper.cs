using System;
using System.Collections;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace Microsoft.MobileDevices.Utils.Xml
{
    //////////////////////////////////////////////////////////////////////

    // XmlHelper can serialize and deserialize a nested structure of: 
    // basic values, enums, a limited number of array types (string[], 
    // class[], but not new int[1][3] or ArrayList), and classes. This 
    // fairly easily implemented, but opens the door for infinite loops 
    // and type resolution problems: a) this class will run forever if 
    // there is a circular reference (a.b.c.a, etc.) b) assuming that we 
    // can include the assembly in the xml file, it still may not resolve 
    // the correct type.

    //////////////////////////////////////////////////////////////////////
    // Supported property attributes
    //   [XmlIgnore]

    public class XmlHelper
    {
        private const string fileTag = "File";

        public static void Serialize(string fileName, object obj)
        {
            XmlDocument doc = new XmlDocument();
            // SerializeRecursive returns null for a null object, so AppendChild would then fail
            // here.
            XmlNode root = XmlHelper.Serialize(doc, obj); // serialize the object into the 
            // xml document

            doc.AppendChild(root);
            doc.Save(fileName);
        }

        public static XmlNode Serialize(XmlDocument doc, object obj)
        {
            return SerializeRecursive(doc, obj,
                obj.GetType().Name);
        }

        public static string Serialize(object obj)
        {
            XmlDocument doc = new XmlDocument();
            XmlNode root = XmlHelper.Serialize(doc, obj); // serialize the object into the 
            // xml document
            return root.OuterXml;
        }

        public static object Deserialize(Type type, string fileName)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(fileName);
            // The root element is taken, past any XML declaration or comments.
            return Deserialize(type, doc.DocumentElement);
        }

        public static object Deserialize(Type type, XmlNode node)
        {
            while (node.NodeType == XmlNodeType.Comment) node = node.NextSibling;

            // An element carrying a File attribute is loaded from that other file instead of from
            // its own content. A file that refers back to itself never terminates.
            XmlNode nodeFileName = node.Attributes[fileTag];  // gave up on designing a tag, using magic instead
            if (nodeFileName != null)
                return Deserialize(type, nodeFileName.InnerText); // allow the xml file to reference another

            object value;
            // configure property with the XmlNode
            if (type.IsEnum)
            {
                value = XmlHelper.StringToEnum(type, node.InnerText);
            }
            else if (type.IsValueType && Misc.ImplementsInterface(type,
                typeof(IConvertible)))
            {
                // use reflection (vs object.tostring) to get more specialized parsing
                value = Convert.ChangeType(node.InnerText, type, null);
            }
            else if (type.IsArray)
            {
                Type elementType = GetTypeOfElement(type);
                // Array length equals the child-element count; comments and other nodes take no
                // slot.
                Array array = Array.CreateInstance(elementType, node.SelectNodes("*").Count);
                int i = 0;
                foreach (XmlNode child in node.SelectNodes("*"))
                {
                    object elementValue = XmlHelper.Deserialize(elementType, child);
                    array.SetValue(elementValue, i++);
                }
                value = array;
            }
            else if (type == typeof(string))
            {
                value = node.InnerText;
            }
            else
            {
                // assume that it is a class and create it. 
                value = Activator.CreateInstance(type);

                foreach (XmlNode child in node.SelectNodes("*"))
                {
                    // An element name that no member has reaches the ArgumentException below.
                    MemberInfo[] members = type.GetMember(child.Name);
                    MemberInfo member = members.Length > 0 ? members[0] : null;
                    MemberTypes memberType = null != member ? member.MemberType : MemberTypes.Custom;

                    FieldInfo field = null;
                    PropertyInfo property = null;
                    Type childType;

                    if (memberType == MemberTypes.Field)
                    {
                        field = (FieldInfo)member;
                        childType = field.FieldType;
                    }
                    else if (memberType == MemberTypes.Property)
                    {
                        property = (PropertyInfo)member;
                        childType = property.PropertyType;
                    }
                    else
                        throw new ArgumentException("Xmlhelper.Deserialize() property or field named: " +
                            child.Name + " not found", "type");

                    // The child value is built even for members later skipped by
                    // ShouldDeserialize, so unsupported types still fail here.
                    object memberValue = XmlHelper.Deserialize(childType, child);

                    if (memberType == MemberTypes.Field && ShouldDeserialize(field))
                    {
                        field.SetValue(value, memberValue);
                    }
                    else if (memberType == MemberTypes.Property && ShouldDeserialize(property))
                    {
                        property.SetValue(value, memberValue, null);
                    }
                }
            }
            return value;
        }

        // given int[] return int
        private static Type GetTypeOfElement(Type type)
        {
            // Builds an assembly-qualified name and drops the first "[]". For example, "Ns.Foo[],
            // Asm..." becomes "Ns.Foo, Asm...". A jagged type like "int[][]" therefore yields
            // "int[]".
            string fulltype = type.FullName + ", " + type.Assembly.GetName().FullName;
            // remove [] from the end of the string.
            int index = fulltype.IndexOf("[]");
            fulltype = fulltype.Remove(index, 2);

            return Type.GetType(fulltype);
        }

        //////////////////////////////////////////////////////////////////////

        private static XmlNode SerializeRecursive(XmlDocument doc, object obj, string name)
        {
            XmlNode node = null;

            // handle null
            if (obj == null)
            {
                // Null members are left out entirely, so on reading back they keep their
                // constructor defaults.
                return node; // abandon all hope
            }

            // get info about the object
            Type type = obj.GetType();
            node = doc.CreateElement(name);

            // handle value types
            if ((type.IsValueType && Misc.ImplementsInterface(type, typeof(IConvertible))) ||
                type == typeof(string))
            {
                node.InnerText = obj.ToString();
                return node;
            }
            if (type == typeof(ArrayList))
            {
                throw new ArgumentException("ArrayList is not supported for serialization, " +
                    "use [] in stead");
            }

            // handle arrays 
            if (type.BaseType == typeof(Array))
            {
                Array array = (Array)obj;
                Type elementType = GetTypeOfElement(type);

                // An empty array yields no element at all, so it reads back as the member's
                // default, usually null, and not as an empty array.
                if (array.Length == 0)
                {
                    node = null;
                }
                else foreach (object element in array)
                    {
                        // Element names are lowercased type names. For example, string[] gives
                        // <string> children. Reading back ignores these names and uses the array's
                        // element type.
                        string childName = elementType.Name.ToLower();
                        if (elementType.IsValueType || elementType == typeof(string))
                        {
                            childName = childName.ToLower(); // handle int, uint, string, but not 
                        }
                        XmlNode child = SerializeRecursive(node.OwnerDocument, element, childName);
                        if (child != null)
                        {
                            node.AppendChild(child);
                        }
                    }

            }
            else
            {
                // handle the other types
                FieldInfo[] fields = type.GetFields();
                foreach (FieldInfo field in fields)
                {
                    if (ShouldSerialize(field))
                    {
                        object fieldValue = field.GetValue(obj);
                        XmlNode child = XmlHelper.SerializeRecursive(node.OwnerDocument,
                            fieldValue, field.Name);

                        if (child != null)
                        {
                            node.AppendChild(child);
                        }
                    }
                }

                PropertyInfo[] properties = type.GetProperties();
                foreach (PropertyInfo property in properties)
                {
                    if (ShouldSerialize(property))
                    {
                        object propertyValue = property.GetValue(obj, null);
                        XmlNode child = XmlHelper.SerializeRecursive(node.OwnerDocument,
                            propertyValue, property.Name);

                        if (child != null)
                        {
                            node.AppendChild(child);
                        }
                    }
                }
            }
            return node;

        }

        private static bool ShouldSerialize(MemberInfo member)
        {
            bool serialize = true;

            // Properties must be both readable and writable, and readonly fields are excluded, so
            // only members that can be round-tripped are written. Attribute checks run only when
            // these tests pass.
            if (member.MemberType == MemberTypes.Property &&
                (!((PropertyInfo)member).CanRead || !((PropertyInfo)member).CanWrite))
            {
                // properties must be read write
                serialize = false;
            }
            else if (member.MemberType == MemberTypes.Field && ((FieldInfo)member).IsInitOnly)
            {
                serialize = false;
            }
            else
            {
                // check for ignore attribute
                object[] attributes = member.GetCustomAttributes(false);
                foreach (object attribute in attributes)
                {
                    // Exact type match, so subclasses of XmlIgnoreAttribute are not honoured.
                    if (attribute.GetType() == typeof(XmlIgnoreAttribute))
                    {
                        serialize = false;
                        break;
                    }
                }
            }

            return serialize;
        }

        private static bool ShouldDeserialize(MemberInfo member)
        {
            return XmlHelper.ShouldSerialize(member);
        }

        private XmlHelper() { } // private constructor to prevent instantiation

        /// <summary>
        /// Only values 0 to 999 are searched, so enums with negative, larger or flags-combined
        /// values always throw here. The comparison is case-sensitive.
        /// </summary>
        public static object StringToEnum(Type type, string value)
        {
            // seek to the right values
            const int maxEnumSize = 1000;
            for (int i = 0; i < maxEnumSize; i++)
            {
                if (Enum.IsDefined(type, Enum.ToObject(type, i)))
                {
                    object eValue = Enum.ToObject(type, i);
                    if (value == eValue.ToString())
                    {
                        return eValue;
                    }
                }
            }

            throw new ArgumentException("invalid enum: " + value, "value");
        }
    }
}
