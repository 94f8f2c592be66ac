/*
 * Covers the utility library on its own. A CePerf session is enabled, flushed, disabled and parsed
 * into CSV. Command-line switches are split from their data. A DataShare is read and written from
 * two instances and from a second process, then filled up to its size limit. DebugHelper output is
 * captured line by line, and DebugMessageBox is shown for real with a timer that answers each box.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.MobileDevices.Utils;
using Microsoft.MobileDevices.Utils.CePerf;
using Xunit;

namespace Microsoft.MobileDevices.Tests
{
    public class CePerfTests
    {
        [Fact]
        public void ControlsAndFlushesANamedSession()
        {
            using (TempFolder folder = new TempFolder())
            {
                string log = Path.Combine(folder.Path, "perf.log");
                string session = Names.Unique("Session");
                // Enables recording and storage for a uniquely named session, so parallel runs do
                // not share a session.
                CePerfSession.Control(session, true, log);
                CePerfSession.FlushAndClear(session, true, true);
                string[] flushed = File.ReadAllLines(log);
                Assert.Contains(flushed, line => line.EndsWith("\t" + session + "\trecording enabled, storage enabled"));

                // Cleared: the next flush writes only what came after, here the session's reopening.
                CePerfSession.Control(session, false, log);
                CePerfSession.FlushAndClear(session, true, false);
                string[] all = File.ReadAllLines(log);
                // The second flush adds exactly three lines, the second of them the disable
                // record. The lines of the first flush are not written again, which shows that the
                // first flush cleared them.
                Assert.Equal(flushed.Length + 3, all.Length);
                Assert.EndsWith("\trecording disabled, storage disabled", all[flushed.Length + 1]);

                Assert.True(Perf.ParsePerfLog("Boot", log, true, false, true));
                // ParsePerfLog writes Boot.csv into the log's folder, named after its first
                // argument, with one line more than the log.
                Assert.Equal(all.Length + 1, File.ReadAllLines(Path.Combine(folder.Path, "Boot.csv")).Length);
                // Assert.Throws matches the exact type, so an empty session name must raise a
                // plain Exception and not a subclass.
                Assert.Throws<Exception>(() => CePerfSession.Control("", true, log));
            }
        }
    }

    public class CommandLineTests
    {
        [Fact]
        public void ParsesSwitchesWithTheirData()
        {
            List<string> seen = new List<string>();
            CommandLine line = new CommandLine(new[] { "/a", "x", "-b", "/c", "y z" });
            // A switch may start with / or -. It takes the next argument as its data unless that
            // argument is itself a switch: "-b" is followed by "/c" and gets empty data, while "y
            // z" stays one value.
            Assert.True(line.Parse((command, data) => { seen.Add(command + "=" + data); return true; }));
            Assert.Equal(new[] { "a=x", "b=", "c=y z" }, seen);
            // ToString joins the arguments with single spaces and does not quote "y z".
            Assert.Equal("/a x -b /c y z", line.ToString());
        }

        [Fact]
        public void EmptyAndBareValues()
        {
            // This callback answers false whenever it is called, and the one below answers true
            // only for a null command.
            Assert.False(new CommandLine().Parse((command, data) => command == null && data == null && false));
            Assert.True(new CommandLine(new string[0]).Parse((command, data) => command == null));
            // A value before any switch has no switch to belong to, so Parse throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => new CommandLine(new[] { "x", "/a" }).Parse((command, data) => true));
        }
    }

    public class DataShareTests
    {
        [Fact]
        public void ValuesAreSharedByNameAcrossInstancesAndProcesses()
        {
            string name = Names.Unique("share");
            using (DataShare share = new DataShare(name))
            {
                share["alpha"] = "one";
                share["beta"] = 2;
                share["gamma"] = "three";
                using (DataShare second = new DataShare(name))
                {
                    Assert.Equal("one", second["alpha"]);
                    // The integer 2 comes back as the string "2".
                    Assert.Equal("2", second["beta"]);
                    second["alpha"] = "a longer value";
                    // Setting null removes the key, which is why beta is missing from the snapshot
                    // count of 3 (alpha, gamma, delta).
                    second["beta"] = null;
                }
                Assert.Equal("a longer value", share["alpha"]);
                Assert.Null(share["beta"]);
                Assert.Equal("three", share["gamma"]);

                // Another process: Mono's C# shell over the same library.
                string library = typeof(DataShare).Assembly.Location;
                // The other process prints gamma, overwrites it with a shorter value and adds
                // delta, all through the same named share.
                ProcessStartInfo start = new ProcessStartInfo("csharp", "-r:" + library + " -e \"var d = new Microsoft.MobileDevices.Utils.DataShare(\\\"" + name
                    + "\\\"); Console.WriteLine(d[\\\"gamma\\\"]); d[\\\"gamma\\\"] = \\\"short\\\"; d[\\\"delta\\\"] = \\\"from process\\\";\"");
                start.UseShellExecute = false;
                start.RedirectStandardOutput = true;
                using (Process other = Process.Start(start))
                {
                    Assert.Equal("three", other.StandardOutput.ReadToEnd().Trim());
                    other.WaitForExit();
                }

                IDictionary snapshot = share.GetSnapshot();
                Assert.Equal(3, snapshot.Count);
                Assert.Equal("short", snapshot["gamma"]);
                Assert.Equal("from process", snapshot["delta"]);
                List<string> keys = new List<string>();
                foreach (DictionaryEntry entry in share)
                {
                    keys.Add((string)entry.Key);
                }
                keys.Sort();
                Assert.Equal(new[] { "alpha", "delta", "gamma" }, keys);

                // The used count has 16 bits: 6 header bytes, 6 for the record of "k" and 2 a char
                // would make 65536.
                using (DataShare full = new DataShare(Names.Unique("full")))
                {
                    // With 32761 chars the total is 6 + 6 + 65522 = 65534, the largest size that
                    // still fits.
                    Assert.Throws<ArgumentOutOfRangeException>(() => full["k"] = new string('x', 32762));
                    full["k"] = new string('x', 32761);
                    Assert.Equal(32761, ((string)full["k"]).Length);
                }

                // After Dispose, reading throws DataShare.TimeoutException rather than
                // ObjectDisposedException. The using block then disposes the share a second time.
                share.Dispose();
                Assert.Throws<DataShare.TimeoutException>(() => share["alpha"]);
            }
        }
    }

    public class DebugHelperTests
    {
        public class Probe
        {
            public int Count = 2;
            public string Name { get { return "probe"; } }
            public string this[int index] { get { return "item"; } }
            public override string ToString() { return "Probe!"; }
        }

        [Fact]
        public void WritesObjectsLinesAndArraysToDebugOutput()
        {
            using (Captured output = new Captured())
            {
                DebugHelper.WriteObject(new Probe());
                DebugHelper.WriteLine("{0} + {1}", 1, 2);
                DebugHelper.Write(new[] { "x", null });
                DebugHelper.Assert(false, "no debugger, no report");
                DebugHelper.WriteLine("after");
                string[] lines = output.Text.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                // WriteObject prints ToString, then each field and then each property, the indexer
                // counting as Item with empty output. The failed Assert adds no line. Write prints
                // the array's type, its count and each item indented, with null shown as empty.
                Assert.Equal(new[] { "Probe!", "Found 1 members of type Field", "Count = 2", "Found 2 members of type Property", "Name = probe", "Item = ",
                    "1 + 2", "System.String[]", "Writing 2 items in array", "    [0] = x", "    [1] = ", "after" }, lines);
            }
            Assert.Throws<NullReferenceException>(() => DebugHelper.WriteObject(null));
        }
    }

    public class DebugMessageBoxTests
    {
        [Fact]
        public void ShowsARealBoxOnlyWhenActive()
        {
            DebugMessageBox.Active = false;
            // When inactive, Verify answers true without showing any box.
            Assert.True(DebugMessageBox.Verify("not shown"));
            DebugMessageBox.Show("not shown");

            List<string> seen = new List<string>();
            // A Windows Forms timer ticks on the UI thread while the modal box runs its message
            // loop, so each tick can click the accept button of the open box.
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                // Enter answers with the default button, the box's accept button.
                foreach (Form box in Application.OpenForms)
                {
                    seen.Add(box.Text);
                    ((Button)box.AcceptButton).PerformClick();
                    break;
                }
            };
            DebugMessageBox.Title = "Debug check";
            DebugMessageBox.Active = true;
            try
            {
                timer.Start();
                Assert.True(DebugMessageBox.Verify("Continue the test?"));
                DebugMessageBox.Show("Step done");
                // Verify's box carries the Title, while the box from Show has an empty caption.
                Assert.Equal(new[] { "Debug check", "" }, seen);
            }
            finally
            {
                // Resets Active even after a failed assert, so the tests that follow never open a
                // real box.
                DebugMessageBox.Active = false;
                timer.Dispose();
            }
        }
    }
}
