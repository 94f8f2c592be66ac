/*
 * Checks screen capture, file lookup by display name and process launching on the machine running
 * the tests. Captures are checked by reading the BMP header fields and the file length. Process
 * tests run /bin/sh, /bin/true, /bin/sleep and a temporary script. They check exit codes, the wait
 * limits and the CPDResult outcomes of CreateProcessDebug.
 */
using System;
using System.IO;
using Microsoft.MobileDevices.Utils;
using Microsoft.WindowsCE.Logging;
using Microsoft.WindowsCE.Win32API;
using Xunit;
using Process = Microsoft.MobileDevices.Utils.Process;

namespace Microsoft.MobileDevices.Tests
{
    public class CaptureTests
    {
        private static void AssertBitmap(string file, int width, int height)
        {
            // The checks follow the BMP file layout: "BM" signature, width at byte 18, height at
            // 22 and bits per pixel at 28.
            byte[] bmp = File.ReadAllBytes(file);
            Assert.Equal((byte)'B', bmp[0]);
            Assert.Equal((byte)'M', bmp[1]);
            Assert.Equal(width, BitConverter.ToInt32(bmp, 18));
            Assert.Equal(height, BitConverter.ToInt32(bmp, 22));
            Assert.Equal(24, BitConverter.ToInt16(bmp, 28));
            // A 54-byte header plus rows padded to 4 bytes. Width 31 gives 93 bytes, padded to 96,
            // times 40 rows is 3840, plus 54 is 3894.
            Assert.Equal(54 + ((width * 3 + 3) & ~3) * height, bmp.Length);
        }

        [Fact]
        public void CapturesTheScreenOrARectangleToNewFiles()
        {
            string first = Capture.CaptureScreen();
            string second = Capture.CaptureScreen();
            try
            {
                // The first capture goes to ScreenShot.bmp under LogUtils.VirtualRelease, and the
                // second call picks a different name instead of overwriting.
                Assert.Equal(Path.Combine(LogUtils.VirtualRelease, "ScreenShot.bmp"), first);
                Assert.NotEqual(first, second);
                AssertBitmap(first, 240, 320);
                AssertBitmap(second, 240, 320);
            }
            finally
            {
                File.Delete(first);
                File.Delete(second);
            }

            using (TempFolder folder = new TempFolder())
            {
                string part = Capture.CaptureScreen(Path.Combine(folder.Path, "part.bmp"), new RECT { left = 10, top = 20, right = 41, bottom = 60 });
                // The right and bottom edges are exclusive: 41-10 gives width 31 and 60-20 gives
                // height 40.
                AssertBitmap(part, 31, 40);
                // A rect whose right lies left of its left edge is refused with
                // CaptureScreenException.
                Assert.Throws<Capture.CaptureScreenException>(() => Capture.CaptureScreen(Path.Combine(folder.Path, "bad.bmp"), new RECT { left = 50, right = 10, bottom = 5 }));
                // A target inside a folder that doesn't exist throws the same exception.
                Assert.Throws<Capture.CaptureScreenException>(() => Capture.CaptureScreen(Path.Combine(folder.Path, "no/folder.bmp")));
            }
        }
    }

    public class CeUtilsTests
    {
        [Fact]
        public void FindsFilesByDisplayName()
        {
            using (TempFolder root = new TempFolder())
            {
                root.File("top.txt", "");
                string nested = root.File("a/b/report.final.txt", "");
                // Only the last extension is removed, so "report.final.txt" gives "report.final".
                Assert.Equal("report.final", CeUtils.GetFileDisplayName(nested));
                // A missing file gives an empty string, not an exception.
                Assert.Equal("", CeUtils.GetFileDisplayName(Path.Combine(root.Path, "missing.txt")));
                // The search goes down into subfolders (a/b) and returns the full path.
                Assert.Equal(nested, CeUtils.FindFileByDisplayName(root.Path, "report.final"));
                Assert.Equal("", CeUtils.FindFileByDisplayName(root.Path, "other"));
            }
        }
    }

    public class ProcessTests
    {
        [Fact]
        public void RunsProgramsAndReturnsTheirExitCodes()
        {
            Process.CreateProcessWait("/bin/sh -c \"exit 0\"");
            Assert.Equal(3, Process.CreateProcessExitCode("/bin/sh -c \"exit 3\""));
            using (TempFolder folder = new TempFolder())
            {
                // The folder name has a space, so the script path is quoted in each command line
                // below. The script writes its second argument into the file named by its first
                // and exits with 7.
                string script = folder.File("my tools/run.sh", "#!/bin/sh\necho \"$2\" > \"$1\"\nexit 7\n");
                // The script file is written without the execute bit, so chmod must run before it
                // can be launched.
                System.Diagnostics.Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
                string output = Path.Combine(folder.Path, "out.txt");
                // The 5000 ms limit is long enough for the script to finish and report exit code
                // 7.
                Assert.Equal(7, Process.CreateProcessExitCode("\"" + script + "\" " + output + " hello", 5000));
                Assert.Equal("hello", File.ReadAllText(output).Trim());

                Process.CreateProcess("\"" + script + "\" " + output + " again");
                // CreateProcess does not wait for the script, so the test polls the output in 50
                // ms steps for up to 5000 ms.
                for (int waited = 0; waited < 5000 && File.ReadAllText(output).Trim() != "again"; waited += 50)
                {
                    System.Threading.Thread.Sleep(50);
                }
                Assert.Equal("again", File.ReadAllText(output).Trim());
            }
            Assert.Throws<Win32APIException>(() => Process.CreateProcessWait("/no/such/program"));
            // sleep 5 outlasts the 100 ms limit, and the overrun is reported as Win32APIException.
            Assert.Throws<Win32APIException>(() => Process.CreateProcessWait("/bin/sleep 5", 100));
            // A command line with an unmatched opening quote is refused before anything is
            // launched.
            Assert.Throws<ArgumentException>(() => Process.CreateProcess("\"/bin/sh -c true"));
        }

        [Fact]
        public void DebugRunReportsOkFailTimeoutAndHung()
        {
            Assert.Equal(Process.CPDResult.OK, Process.CreateProcessDebug("/bin/true"));
            Assert.Equal(Process.CPDResult.FAIL, Process.CreateProcessDebug("/bin/sh -c \"exit 1\""));
            Assert.Equal(Process.CPDResult.FAIL, Process.CreateProcessDebug("/no/such/program"));
            // A busy loop under a 300 ms first limit gives TIMEOUT.
            Assert.Equal(Process.CPDResult.TIMEOUT, Process.CreateProcessDebug("/bin/sh -c \"while :; do :; done\"", 300, Process.INFINITE));
            // A sleeping program, with 5000 and 300 as limits, gives HUNG.
            Assert.Equal(Process.CPDResult.HUNG, Process.CreateProcessDebug("/bin/sleep 10", 5000, 300));
        }

        [Fact]
        public void NamesTheRunningProgram()
        {
            // GetProcessName gives the full path of the test host's own first command-line
            // argument.
            Assert.Equal(Path.GetFullPath(Environment.GetCommandLineArgs()[0]), Process.GetProcessName());
        }
    }
}
