using System;
using System.Diagnostics;
using System.Reflection;

namespace Microsoft.MobileDevices.Utils
{
    /// <summary>
    /// Simple class to relay basic debug info
    /// </summary>
    public class DebugHelper
    {
        private DebugHelper()
        {
        }

        #region Methods

        /// <summary>
        /// Assert that a condition is true. The assertion is only evaluated
        /// when a debugger is attached.
        /// </summary>
        /// <param name="condition"></param>
        public static void Assert(bool condition)
        {
            Assert(condition, "", "");
        }

        /// <summary>
        /// Assert that a condition is true. If the condition is false and a
        /// debugger is attached, the message is reported.
        /// </summary>
        /// <param name="condition"></param>
        public static void Assert(bool condition, string message)
        {
            Assert(condition, message, "");
        }

        /// <summary>
        /// Assert that a condition is true. If the condition is false and a
        /// debugger is attached, the message and detailMessage are reported.
        /// </summary>
        /// <param name="condition"></param>
        public static void Assert(bool condition, string message, string detailMessage)
        {
            // Without a debugger, the condition is ignored entirely, so it must have no needed
            // side effects.
            if(Debugger.IsAttached)
            {
                Debug.Assert(condition, message, detailMessage);
            }
        }

        /// <summary>
        /// Write the fields and properties of an arbitrary object to the debugger in the
        /// format "{fieldName} = {fieldValue}".
        /// </summary>
        /// <param name="obj"></param>
        public static void WriteObject(object obj)
        {
            // A null obj throws here on GetType, after the null line has been written.
            Debug.WriteLine(obj);
            Type objType = obj.GetType();

            DebugHelper.Write(objType.GetFields(), obj);
            DebugHelper.Write(objType.GetProperties(), obj);
        }

        /// <summary>
        /// Write the formatted message, with its arguments replaced, to the debugger.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public static void WriteLine(string format, params object[] args)
        {
            string line = string.Format(format, args);
            Debug.WriteLine(line);
        }

        /// <summary>
        /// Write the array to the debugger in the format:
        /// <code>
        /// Writing {array.Length} items in array{cr}
        /// [0] = {array[0]}{cr}
        /// [1] = {array[1]}{cr}
        /// [2] = {array[2]}{cr}
        /// [...]
        /// [{array.Length-1}] = {array[array.Length - 1]}{cr}
        /// </code>
        /// </summary>
        /// <param name="array"></param>
        public static void Write(Array array)
        {
            Debug.WriteLine(array);
            DebugHelper.WriteLine("Writing {0} items in array",
                array.Length);
            Debug.IndentLevel++;
            int index = 0;
            foreach (Object o in array)
            {
                DebugHelper.WriteLine("[{0}] = {1}",
                    index++, o);
            }
            Debug.IndentLevel--;
        }

        private static void Write(MemberInfo[] members, object obj)
        {
            if (members.Length > 0)
            {
                string preamble = string.Format("Found {0} members", members.Length);
                // The type shown is that of the first member only; callers pass arrays of one
                // kind.
                preamble += string.Format(" of type {0}", members[0].MemberType);
                DebugHelper.WriteLine(preamble);
                foreach (MemberInfo mi in members)
                {
                    DebugHelper.Write(mi, obj);
                }
            }
        }

        private static void Write(MemberInfo member, object user)
        {
            object value = null;

            switch (member.MemberType)
            {
                case MemberTypes.Field:
                    {
                        FieldInfo fi = (FieldInfo)member;
                        value = fi.GetValue(user);
                    }
                    break;
                case MemberTypes.Property:
                    {
                        PropertyInfo pi = (PropertyInfo)member;
                        // Indexed properties need arguments, so they are written with no value.
                        value = pi.GetIndexParameters().Length > 0 ? null : pi.GetValue(user, null);
                    }
                    break;
                default:
                    // Only fields and properties are expected, since the callers pass only
                    // GetFields and GetProperties results.
                    throw new TypeLoadException(
                        string.Format("Unknown member type {0}",
                        member.MemberType));
            }
            DebugHelper.WriteLine("{0} = {1}",
                member.Name, value);
        }

        #endregion
    }

    /// <summary>
    /// Simple class to display a message box
    /// </summary>
    public class DebugMessageBox
    {
        private static bool active = false;

        private static string title = "";

        public DebugMessageBox()
        {}

        /// <summary>
        /// Shows a message box
        /// </summary>
        /// <param name="s"></param>
        public static void Show(string s)
        {
            // When the box is inactive, nothing is shown and the call returns at once.
            if (active)
            {
                System.Windows.Forms.MessageBox.Show(s);

            }
        }

        /// <summary>
        /// Shows a message box, asking a set of options
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public static bool Verify(string message)
        {
            if (active)
            {
                // Default button is Yes, so pressing Enter confirms.
                if ((System.Windows.Forms.DialogResult.Yes ==
                    System.Windows.Forms.MessageBox.Show(message, title,
                    System.Windows.Forms.MessageBoxButtons.YesNo,
                    System.Windows.Forms.MessageBoxIcon.Question,
                    System.Windows.Forms.MessageBoxDefaultButton.Button1)))
                    return (true);
                return (false);
            }
            // When inactive, every check counts as confirmed, so callers go ahead without asking.
            return (true);
        }

        /// <summary>
        /// Gets/Sets the value which indicates whether this class is active.
        /// </summary>
        /// <remarks>
        /// Normally, true for this class indicates that a class is active and
        /// producing output.  In this case, however, the degenerate name of
        /// the property averts confusion.
        /// </remarks>
        public static bool Active
        {
            get
            {
                return active;
            }
            set
            {
                active = value;
            }
        }

        /// <summary>
        /// Gets/Sets the Title property.
        /// </summary>
        public static string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
            }
        }
    }
}
