/*
 * Checks the text-file, directory-copy, file-search, naming, stream and text-conversion helpers in
 * Files and Misc. Text files are written and read by paths relative to LogUtils.VirtualRelease,
 * and that test removes its unique folder there in a finally block. The other tests work in
 * TempFolder instances that delete themselves. Several checks pin down edge cases: out-of-range
 * line numbers and missing files give null, a missing search root throws, and a null stream is
 * accepted on close.
 */
using System;
using System.IO;
using Microsoft.MobileDevices.Utils;
using Microsoft.WindowsCE.Logging;
using Xunit;

namespace Microsoft.MobileDevices.Tests
{
    public class FilesTests
    {
        [Fact]
        public void TextFilesUnderTheReleaseFolderAreWrittenAndRead()
        {
            // A unique folder keeps runs apart; the write is expected to create the missing logs
            // subfolder under VirtualRelease.
            string folder = Names.Unique("release");
            string relative = folder + "/logs/run.txt";
            try
            {
                Assert.True(Files.WriteTextFile(relative, "first\r\nsecond line\r\nthird"));
                string path = Path.Combine(LogUtils.VirtualRelease, relative);
                Assert.True(File.Exists(path));
                Assert.Equal("first\r\nsecond line\r\nthird", Files.ReadTextFile(relative));

                // Line indexes count from 0, so 1 is the second line; "\r\n" separates lines and
                // is not part of the returned text.
                Assert.Equal("second line", Files.GetLineFromFile(path, 1));
                Assert.Equal("third", Files.GetLineFromFile(path, 2));
                // Index 3 is one past the last line and 5 is further out; both give null rather
                // than throwing.
                Assert.Null(Files.GetLineFromFile(path, 3));
                Assert.Null(Files.GetLineFromFile(path, 5));
                // Matching is by substring, so "hir" finds "third".
                Assert.Equal("third", Files.GetLineFromFileContaining(path, "hir"));
                Assert.Null(Files.GetLineFromFileContaining(path, "fourth"));
                Assert.Null(Files.ReadTextFile(folder + "/missing.txt"));
                // A file stands where the folder would be made.
                Assert.False(Files.WriteTextFile(relative + "/inside.txt", "lost"));
            }
            finally
            {
                // The delete is recursive and rooted at VirtualRelease, because the files were
                // written there and not in the working folder.
                Directory.Delete(Path.Combine(LogUtils.VirtualRelease, folder), true);
            }
        }

        [Fact]
        public void CopyDirectoryCopiesNestedFolders()
        {
            using (TempFolder source = new TempFolder())
            using (TempFolder target = new TempFolder())
            {
                source.File("a.txt", "A");
                source.File("sub/deeper/b.txt", "B");
                string destination = Path.Combine(target.Path, "copy");

                // The "copy" folder does not exist beforehand, so the copy must create it along
                // with the nested sub/deeper levels.
                Files.CFCopyDirectory(source.Path, destination);

                Assert.Equal("A", File.ReadAllText(Path.Combine(destination, "a.txt")));
                Assert.Equal("B", File.ReadAllText(Path.Combine(destination, "sub/deeper/b.txt")));
            }
        }
    }

    public class MiscFileTests
    {
        [Fact]
        public void FindsFilesAndGeneratesFreeNames()
        {
            // The app folder is expected to be the folder holding the assembly that defines Misc.
            Assert.Equal(Path.GetDirectoryName(typeof(Misc).Assembly.Location), Misc.GetAppFolder());

            using (TempFolder root = new TempFolder())
            {
                string nested = root.File("one/two/target.dat", "x");
                // FindFile searches subfolders and returns backslash separators, so these are
                // turned into '/' before comparing with the host path.
                Assert.Equal(nested, Misc.FindFile(root.Path, "target.dat").Replace('\\', '/'));
                // A name that is not found gives an empty string, while a search root that does
                // not exist throws.
                Assert.Equal("", Misc.FindFile(root.Path, "absent.dat"));
                Assert.Throws<DirectoryNotFoundException>(() => Misc.FindFile(Path.Combine(root.Path, "none"), "target.dat"));

                string log = Path.Combine(root.Path, "log.txt");
                // A free name comes back unchanged. Once log.txt and log1.txt exist the expected
                // answer is log2.txt, with the number placed before the extension.
                Assert.Equal(log, Misc.GenerateFilename(log));
                File.WriteAllText(log, "");
                File.WriteAllText(Path.Combine(root.Path, "log1.txt"), "");
                Assert.Equal(Path.Combine(root.Path, "log2.txt"), Misc.GenerateFilename(log));
            }

            // Plain folders at the root are not storage cards.
            Assert.DoesNotContain(Misc.GetStorageCards(), card => card.TrimEnd('/') == "/tmp");
        }

        [Fact]
        public void CopiesAndClosesStreams()
        {
            byte[] data = new byte[3000];
            // A fixed seed gives the same 3000 bytes on every run.
            new Random(7).NextBytes(data);
            MemoryStream input = new MemoryStream(data), output = new MemoryStream();

            Misc.CopyStream(input, output);
            Assert.Equal(data, output.ToArray());

            // Closing is checked through CanWrite, which a closed MemoryStream reports as false;
            // passing null must not throw.
            Misc.CloseStream(output);
            Assert.False(output.CanWrite);
            Misc.CloseStream(null);
        }
    }

    public class MiscTextTests
    {
        [Fact]
        public void ConvertsDecimalTextToHex()
        {
            // Decimal text becomes upper-case hex with no padding, e.g. 4096 is 0x1000.
            Assert.Equal("FF", Misc.GetHexFromString("255"));
            Assert.Equal("1000", Misc.GetHexFromString("4096"));
            Assert.Equal("0", Misc.GetHexFromString("0"));
            Assert.Throws<FormatException>(() => Misc.GetHexFromString("ten"));
        }

        [Fact]
        public void TurnsMessageInsertsIntoFormatItems()
        {
            // %1 and %2 become {0} and {1}, and !5.2x! becomes width 5 with format x2. %n becomes
            // a newline, %% a percent sign and %. a period. Literal braces are doubled so
            // string.Format keeps them. Tracing 10 through {1,5:x2}: x2 gives "0a", which is
            // right-aligned in five characters as "   0a".
            string format = Misc.FormatMessageToStringFormat("%1 has %2!5.2x! items%n{set} 100%% done%.");
            Assert.Equal("{0} has {1,5:x2} items\n{{set}} 100% done.", format);
            Assert.Equal("a has    0a items\n{set} 100% done.", string.Format(format, "a", 10));
            Assert.Equal("{0} of {1}", Misc.FormatMessageToStringFormat("%1 of %2"));
            Assert.Equal("plain", Misc.FormatMessageToStringFormat("plain"));
        }

        [Fact]
        public void TellsWhetherATypeImplementsAnInterface()
        {
            // Interfaces reached through a base class count as well: FileStream gets IDisposable
            // through Stream.
            Assert.True(Misc.ImplementsInterface(typeof(System.Collections.ArrayList), typeof(System.Collections.IList)));
            Assert.True(Misc.ImplementsInterface(typeof(FileStream), typeof(IDisposable)));
            Assert.False(Misc.ImplementsInterface(typeof(string), typeof(System.Collections.IList)));
        }
    }
}
