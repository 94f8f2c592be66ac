/*
 * Round-trips a sample Settings object through XmlHelper and XmlDocumentEx, and checks StopWatch
 * and ScopeTimer. XmlHelper is used three ways: to a string, to a file on disk, and to a node
 * owned by a caller's XmlDocument. Each form is read back with Deserialize. The XmlDocumentEx test
 * builds one document and saves it. It then loads the file into a second instance and compares the
 * two, both in order and with order ignored. The timer tests assert on real elapsed time, so they
 * sleep, and they also read captured debug output.
 */
using System;
using System.IO;
using System.Xml;
using Microsoft.MobileDevices.Utils;
using Microsoft.MobileDevices.Utils.Xml;
using Xunit;

namespace Microsoft.MobileDevices.Tests
{
    /// <summary>
    /// Serialization payload. It has public fields, an XmlIgnore field and one auto-property, so
    /// the expected strings below show which serializer honours XmlIgnore and that properties are
    /// written as well.
    /// </summary>
    public class Settings
    {
        public int Count;
        public string Name;
        public DayOfWeek Day;
        public int[] Values;
        [System.Xml.Serialization.XmlIgnore]
        public string Hidden;
        public bool Enabled { get; set; }
    }

    /// <summary>
    /// Has a uint underlying type, so StringToEnum is checked on an enum that is not backed by int.
    /// </summary>
    public enum Access : uint { None = 0, Read = 1, Write = 2 }

    public class XmlHelperTests
    {
        private static Settings Sample()
        {
            // Every member is set to a non-default value, so a round trip that drops or resets any
            // one of them fails an assertion.
            return new Settings { Count = 3, Name = "probe", Day = DayOfWeek.Friday, Values = new[] { 4, 5 }, Hidden = "no", Enabled = true };
        }

        [Fact]
        public void SerializesAndDeserializesThroughFilesAndNodes()
        {
            // No XML declaration is written, and each array entry becomes an int32 element. The
            // enum is written by name and the bool as True. Hidden is left out because of
            // XmlIgnore.
            Assert.Equal("<Settings><Count>3</Count><Name>probe</Name><Day>Friday</Day><Values><int32>4</int32><int32>5</int32></Values><Enabled>True</Enabled></Settings>",
                XmlHelper.Serialize(Sample()));

            using (TempFolder folder = new TempFolder())
            {
                string file = Path.Combine(folder.Path, "settings.xml");
                XmlHelper.Serialize(file, Sample());
                // Reads back the file that Serialize(file, ...) just wrote. The cast holds because
                // Deserialize returns object.
                Settings read = (Settings)XmlHelper.Deserialize(typeof(Settings), file);
                Assert.Equal(3, read.Count);
                Assert.Equal("probe", read.Name);
                Assert.Equal(DayOfWeek.Friday, read.Day);
                Assert.Equal(new[] { 4, 5 }, read.Values);
                Assert.True(read.Enabled);
                // Hidden was never written to the file, so it reads back as the field's default,
                // null.
                Assert.Null(read.Hidden);

                // An element with a File attribute is read from that file instead.
                XmlDocument doc = new XmlDocument();
                doc.LoadXml("<!-- linked --><Settings File=\"" + file + "\"/>");
                // FirstChild here is the leading comment node, not the Settings element.
                // Deserialize is expected to get past it and then follow the File attribute to the
                // file written above.
                Assert.Equal("probe", ((Settings)XmlHelper.Deserialize(typeof(Settings), doc.FirstChild)).Name);

                // A file led by a declaration; a comment among the array's elements takes no slot.
                string declared = folder.File("declared.xml", "<?xml version=\"1.0\"?><Settings><Name>led</Name><Values><int32>4</int32><!-- five --><int32>5</int32></Values></Settings>");
                Settings led = (Settings)XmlHelper.Deserialize(typeof(Settings), declared);
                Assert.Equal("led", led.Name);
                // Two entries come back, not three, so the comment between the int32 elements does
                // not become an array slot.
                Assert.Equal(new[] { 4, 5 }, led.Values);
            }

            XmlDocument owner = new XmlDocument();
            // The node returned is created by owner, and it is handed straight back to Deserialize
            // with no string or file in between.
            XmlNode node = XmlHelper.Serialize(owner, Sample());
            Assert.Equal(DayOfWeek.Friday, ((Settings)XmlHelper.Deserialize(typeof(Settings), node)).Day);
        }

        [Fact]
        public void StringToEnumFindsNamesOnly()
        {
            // Saturday matches an enum name exactly.
            Assert.Equal(DayOfWeek.Saturday, XmlHelper.StringToEnum(typeof(DayOfWeek), "Saturday"));
            // A name not defined on the enum throws instead of returning a default.
            Assert.Throws<ArgumentException>(() => XmlHelper.StringToEnum(typeof(DayOfWeek), "Someday"));
            Assert.Equal(Access.Write, XmlHelper.StringToEnum(typeof(Access), "Write"));
            // An untyped ArrayList is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => XmlHelper.Serialize(new System.Collections.ArrayList()));
        }
    }

    public class XmlDocumentExTests
    {
        [Fact]
        public void BuildsReadsSavesAndCompares()
        {
            using (TempFolder folder = new TempFolder())
            {
                XmlDocumentEx doc = new XmlDocumentEx(Path.Combine(folder.Path, "doc.xml"));
                XmlNode root = doc.CreateRoot("tests");
                // AddNodeToRoot appends under the root made by CreateRoot, and its second argument
                // becomes the element's text.
                XmlNode first = doc.AddNodeToRoot("test", "alpha");
                doc.AddAttribute(first, "id", 1);
                XmlNode second = doc.AddNode(root, "test");
                doc.AddAttribute(second, "id", 2);
                doc.AddNode(second, "step", "one");
                doc.AddNode(root, "summary", "done");
                // A document that already has a root refuses a second top-level node.
                Assert.Throws<InvalidOperationException>(() => doc.AppendNode("second-root"));
                // On an empty document, AppendNode creates the root element, with its text, and
                // returns it.
                Assert.Equal("<only>x</only>", new XmlDocumentEx().AppendNode("only", "x").OuterXml);

                Assert.Equal("1", doc.GetAttribute(first, "id"));
                XmlDocument filter = new XmlDocument();
                filter.LoadXml("<f key=\"2\"/>");
                // The filter's attribute is named key, yet it selects the element whose id is 2. A
                // null first argument is accepted.
                XmlElement[] found = doc.GetElementsByAttributes(null, "test", filter.DocumentElement.Attributes);
                Assert.Single(found);
                Assert.Same(second, found[0]);
                Assert.True(doc.AttributesMatch(first.Attributes, first.Attributes));
                Assert.False(doc.AttributesMatch(first.Attributes, second.Attributes));

                doc.Save();
                XmlDocumentEx copy = new XmlDocumentEx();
                // Load takes no path, so FileName must be set before it is called.
                copy.FileName = doc.FileName;
                copy.Load();
                Assert.True(doc.ContentsEquals(copy));

                XmlDocumentEx reordered = new XmlDocumentEx();
                reordered.LoadXml("<tests><summary>done</summary><test id=\"2\"><step>one</step></test><test id=\"1\">alpha</test></tests>");
                // Same elements, but summary comes first and the tests come in reverse.
                // ContentsEquals is order-sensitive, so the result is false.
                Assert.False(doc.ContentsEquals(reordered));
                // Node comparison ignores sibling order, so the same pair counts as equal.
                Assert.True(doc.ContentsEqualsUsingNodeComparison(reordered));
                reordered.DocumentElement.AppendChild(reordered.CreateElement("extra"));
                // With true passed, one extra child element is enough to make the documents
                // differ.
                Assert.False(doc.ContentsEquals(reordered, true));

                // Files led by a declaration are compared by their root elements, children with their attributes.
                XmlDocumentEx one = new XmlDocumentEx(folder.File("one.xml", "<?xml version=\"1.0\"?><suite><case id=\"1\">a</case></suite>"));
                XmlDocumentEx same = new XmlDocumentEx(folder.File("same.xml", "<?xml version=\"1.0\"?><suite><case id=\"1\">a</case></suite>"));
                XmlDocumentEx other = new XmlDocumentEx(folder.File("other.xml", "<?xml version=\"1.0\"?><suite><case id=\"2\">a</case></suite>"));
                XmlDocumentEx changed = new XmlDocumentEx(folder.File("changed.xml", "<?xml version=\"1.0\"?><suite><case id=\"1\">b</case></suite>"));
                one.Load();
                same.Load();
                other.Load();
                changed.Load();
                Assert.True(one.ContentsEquals(same));
                Assert.False(one.ContentsEquals(changed));
                Assert.False(one.ContentsEquals(other));
                Assert.False(one.ContentsEquals(other, true));
                XmlDocumentEx swapped = new XmlDocumentEx();
                // Positionally the values line up with named: 1 then 2. The names do not line up:
                // n,id against id,n. Matched by name, id is 1 in one document and 2 in the other.
                swapped.LoadXml("<suite><case n=\"1\" id=\"2\">a</case></suite>");
                XmlDocumentEx named = new XmlDocumentEx();
                named.LoadXml("<suite><case id=\"1\" n=\"2\">a</case></suite>");
                // False, so with true the comparison goes by attribute names, not just by values
                // in order.
                Assert.False(named.ContentsEquals(swapped, true));
                one.AddNodeToRoot("case", "c");
                // AddNodeToRoot works on a loaded document too, and appends after the existing
                // case element.
                Assert.Equal("c", one.DocumentElement.LastChild.InnerText);

                // Prefixes are compared by their namespaces, and neither document is changed.
                XmlDocumentEx prefixA = new XmlDocumentEx();
                prefixA.LoadXml("<a:suite xmlns:a=\"urn:t\"><a:case>x</a:case></a:suite>");
                XmlDocumentEx prefixB = new XmlDocumentEx();
                prefixB.LoadXml("<b:suite xmlns:b=\"urn:t\"><b:case>x</b:case></b:suite>");
                // Both documents use the namespace urn:t, so the prefixes a and b do not make them
                // differ.
                Assert.True(prefixA.ContentsEqualsUsingNodeComparison(prefixB));
                // The comparison leaves prefixA's markup exactly as it was loaded.
                Assert.Equal("<a:suite xmlns:a=\"urn:t\"><a:case>x</a:case></a:suite>", prefixA.OuterXml);

                XmlNode serialized = doc.Serialize(new Settings { Count = 7 });
                // Unlike XmlHelper.Serialize, this output writes Hidden. Null strings and a null
                // array become empty elements. Day shows the enum's zero value, Sunday.
                Assert.Equal("<Settings><Count>7</Count><Name></Name><Day>Sunday</Day><Values></Values><Hidden></Hidden><Enabled>False</Enabled></Settings>", serialized.OuterXml);
            }
        }
    }

    public class TimerTests
    {
        [Fact]
        public void StopWatchMeasuresRunsAndRefusesMisuse()
        {
            StopWatch watch = new StopWatch();
            // Stop before any Start throws.
            Assert.Throws<InvalidOperationException>(() => watch.Stop());
            watch.Start(TimeSpan.FromMilliseconds(300));
            // A second Start while running also throws.
            Assert.Throws<InvalidOperationException>(() => watch.Start());
            Assert.False(watch.Finished());
            System.Threading.Thread.Sleep(350);
            // After sleeping 350 ms, past the 300 ms span given to Start, Finished turns true.
            Assert.True(watch.Finished());
            watch.Stop();
            TimeSpan elapsed = watch.Elapsed;
            // The bounds are 340 and 10000 ms. The sleep alone was 350 ms, and the upper bound
            // allows for a slow machine.
            Assert.InRange(elapsed.TotalMilliseconds, 340, 10000);
            // After Stop, Elapsed is frozen, so a second read equals the first.
            Assert.Equal(elapsed, watch.Elapsed);
            Assert.Equal("time elapsed = " + elapsed, watch.ToString());
            watch.Reset();
            // Reset brings Elapsed back to zero.
            Assert.Equal(TimeSpan.Zero, watch.Elapsed);
        }

        [Fact]
        public void ScopeTimerWritesToDebugOutput()
        {
            using (Captured output = new Captured())
            {
                using (new ScopeTimer("outer-scope"))
                {
                }
                // The constructor writes "Begin", Dispose the elapsed time.
                string[] lines = output.Text.Split('\n');
                // Each message ends in a newline, so two lines split into three pieces and the
                // last piece is empty.
                Assert.Equal(3, lines.Length);
                Assert.StartsWith("outer-scope: Begin", lines[0]);
                Assert.StartsWith("outer-scope: time elapsed = ", lines[1]);
            }
        }
    }
}
