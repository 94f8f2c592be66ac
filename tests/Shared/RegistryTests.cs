/*
 * Checks that the Registry functions and the RegistryHelper class read and write one shared
 * registry tree, and covers key creation, enumeration, deletion, value types and error codes.
 * RegistryHelper works on the key set by OpenKey or CreateKey; later Set, Query and Delete calls
 * act on that key until CloseKey or Dispose, after which they return ERROR_INVALID_HANDLE. Success
 * is reported as 0, and failures as -1 or a native error code, depending on the call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.MobileDevices.Utils;
using Xunit;

namespace Microsoft.MobileDevices.Tests
{
    public class RegistryTests
    {
        /// <summary>
        /// The field initialiser runs for each instance, and xUnit makes one instance per test, so
        /// every test gets its own key.
        /// </summary>
        private readonly string key = Names.Unique(@"Software\Tests\");

        [Fact]
        public void QaHelpersAndRegistryHelperShareOneTree()
        {
            // The length 7 is the character count of "hello ソ".
            Assert.True(Registry.WriteRegString(Registry.HKEY_LOCAL_MACHINE, key, "Greeting", "hello ソ", 7));
            uint number = 0xCAFE;
            // The dword is passed by ref, so it has to live in a local variable.
            Assert.True(Registry.WriteRegDword(Registry.HKEY_LOCAL_MACHINE, key, "Number", ref number));

            using (RegistryHelper helper = new RegistryHelper())
            {
                // The key is opened in upper case and the value is queried as "greeting", so both
                // lookups are expected to ignore case.
                Assert.Equal(RegistryHelper.ERROR_SUCCESS, helper.OpenKey(RegistryHelper.HKEY_LOCAL_MACHINE, key.ToUpperInvariant()));
                string text;
                Assert.Equal(0, helper.QueryStringValue("greeting", out text));
                Assert.Equal("hello ソ", text);
                uint read;
                Assert.Equal(0, helper.QueryDwordValue("Number", out read));
                Assert.Equal(0xCAFEu, read);
                // This value is written through the helper and read back below through Registry,
                // showing both reach the same tree.
                Assert.Equal(0, helper.SetStringValue("Reply", "back"));
            }

            StringBuilder buffer = new StringBuilder(64);
            Assert.True(Registry.ReadRegString(Registry.HKEY_LOCAL_MACHINE, key, "Reply", buffer, buffer.Capacity));
            Assert.Equal("back", buffer.ToString());
            uint dword = 0;
            Assert.True(Registry.ReadRegDword(Registry.HKEY_LOCAL_MACHINE, key, "Number", ref dword));
            Assert.Equal(0xCAFEu, dword);
            // Reading a string value as a dword returns false, and so does reading a value that
            // does not exist.
            Assert.False(Registry.ReadRegDword(Registry.HKEY_LOCAL_MACHINE, key, "Greeting", ref dword));
            Assert.False(Registry.ReadRegString(Registry.HKEY_LOCAL_MACHINE, key, "Missing", buffer, buffer.Capacity));
        }

        [Fact]
        public void KeysAreCreatedEnumeratedAndDeletedWithTheirSubtree()
        {
            // Creating Second\Deeper must also create the missing middle level, Second.
            Assert.True(Registry.CreateRegKey(Registry.HKEY_CURRENT_USER, key + @"\First"));
            Assert.True(Registry.CreateRegKey(Registry.HKEY_CURRENT_USER, key + @"\Second\Deeper"));

            Registry.RegistryKeyEnumerator keys = new Registry.RegistryKeyEnumerator(Registry.HKEY_CURRENT_USER, key);
            List<string> names = new List<string>();
            while (keys.Next())
            {
                names.Add(keys.KeyName);
            }
            // Only direct children are listed, in the order First then Second; Deeper is not
            // included.
            Assert.Equal(new[] { "First", "Second" }, names);

            // DeleteRegKey removes the key with its subkeys. A second delete of the now-absent key
            // returns false, and enumerating a removed subkey throws.
            Assert.True(Registry.DeleteRegKey(Registry.HKEY_CURRENT_USER, key));
            Assert.False(Registry.DeleteRegKey(Registry.HKEY_CURRENT_USER, key));
            Assert.Throws<Exception>(() => new Registry.RegistryKeyEnumerator(Registry.HKEY_CURRENT_USER, key + @"\Second"));
        }
    }

    public class RegistryHelperTests
    {
        private readonly string key = Names.Unique(@"Software\Tests\");

        [Fact]
        public void ValuesRoundTripWithTheirTypes()
        {
            using (RegistryHelper helper = new RegistryHelper())
            {
                uint disposition;
                // The first CreateKey makes the key, so the disposition is REG_CREATED_NEW_KEY.
                Assert.Equal(0, helper.CreateKey(RegistryHelper.HKEY_LOCAL_MACHINE, key, out disposition));
                Assert.Equal(RegistryHelper.REG_CREATED_NEW_KEY, (int)disposition);

                Assert.Equal(0, helper.SetMultiStringValue("Multi", new[] { "a", "bc", "ソ" }));
                Assert.Equal(0, helper.SetDwordValue("Dword", 0x00620061));
                Assert.Equal(0, helper.SetBinaryValue("Binary", new byte[] { 1, 2, 3, 250 }));
                Assert.Equal(0, helper.SetNoneValue("None", new byte[] { 9, 8 }));

                string[] strings;
                Assert.Equal(0, helper.QueryMultiStringValue("Multi", out strings));
                Assert.Equal(new[] { "a", "bc", "ソ" }, strings);
                string fromDword;
                // The dword comes back as decimal text: 0x00620061 is 98 × 65536 + 97 = 6422625.
                Assert.Equal(0, helper.QueryStringValueFromDwordKey("Dword", out fromDword));
                Assert.Equal("6422625", fromDword);
                byte[] bytes;
                Assert.Equal(0, helper.QueryBinaryValue("Binary", out bytes));
                Assert.Equal(new byte[] { 1, 2, 3, 250 }, bytes);
                Assert.Equal(0, helper.QueryNoneValue("None", out bytes));
                Assert.Equal(new byte[] { 9, 8 }, bytes);

                // A missing value or another type gives -1; the dword query passes the native code on.
                string text;
                Assert.Equal(-1, helper.QueryStringValue("Dword", out text));
                Assert.Null(text);
                // A REG_NONE value read as binary answers -1, so the two byte-array types are kept
                // apart.
                Assert.Equal(-1, helper.QueryBinaryValue("None", out bytes));
                Assert.Equal(0, helper.DeleteValue("Dword"));
                uint number;
                // After the deletion, both the dword query and a repeated delete return
                // ERROR_FILE_NOT_FOUND.
                Assert.Equal((int)RegistryHelper.ERROR_FILE_NOT_FOUND, helper.QueryDwordValue("Dword", out number));
                Assert.Equal((int)RegistryHelper.ERROR_FILE_NOT_FOUND, helper.DeleteValue("Dword"));

                Assert.Equal(0, helper.FlushKey(RegistryHelper.HKEY_LOCAL_MACHINE));
                // A handle such as 12345 that was never opened gives ERROR_INVALID_HANDLE, while a
                // predefined root flushes with 0.
                Assert.Equal(RegistryHelper.ERROR_INVALID_HANDLE, helper.FlushKey(12345));

                helper.CloseKey();
                // The key now exists, so this CreateKey opens it and reports 2 instead of
                // REG_CREATED_NEW_KEY.
                Assert.Equal(0, helper.CreateKey(RegistryHelper.HKEY_LOCAL_MACHINE, key, out disposition));
                Assert.Equal(2, (int)disposition);
                Assert.Equal(0, helper.DeleteKey(RegistryHelper.HKEY_LOCAL_MACHINE, key));
                // After DeleteKey, opening the key again returns ERROR_FILE_NOT_FOUND.
                Assert.Equal((int)RegistryHelper.ERROR_FILE_NOT_FOUND, helper.OpenKey(RegistryHelper.HKEY_LOCAL_MACHINE, key));
            }
        }

        [Fact]
        public void ClosedKeyAnswersInvalidHandle()
        {
            RegistryHelper helper = new RegistryHelper();
            uint disposition;
            Assert.Equal(0, helper.CreateKey(RegistryHelper.HKEY_CURRENT_USER, key, out disposition));
            Assert.Equal(0, helper.SetStringValue("Name", "x"));
            // After Dispose, every call on this helper must answer ERROR_INVALID_HANDLE, even for
            // a value that was just written.
            helper.Dispose();

            string text;
            uint number;
            byte[] bytes;
            string[] strings;
            Assert.Equal(RegistryHelper.ERROR_INVALID_HANDLE, helper.SetStringValue("Name", "y"));
            Assert.Equal(RegistryHelper.ERROR_INVALID_HANDLE, helper.QueryStringValue("Name", out text));
            Assert.Equal(RegistryHelper.ERROR_INVALID_HANDLE, helper.QueryDwordValue("Name", out number));
            Assert.Equal(RegistryHelper.ERROR_INVALID_HANDLE, helper.QueryBinaryValue("Name", out bytes));
            Assert.Equal(RegistryHelper.ERROR_INVALID_HANDLE, helper.QueryMultiStringValue("Name", out strings));
            Assert.Equal(RegistryHelper.ERROR_INVALID_HANDLE, helper.DeleteValue("Name"));
        }
    }
}
