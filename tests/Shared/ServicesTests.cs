#if TESTS_002
extern alias Utils001;
using TTrackerOptions = Utils001::Microsoft.MobileDevices.Utils.TTracker.TTrackerOptions;
#endif
using System;
using System.ComponentModel;
using System.IO;
using Microsoft.MobileDevices.Utils;
using Microsoft.MobileDevices.Utils.TTracker;
using Xunit;

namespace Microsoft.MobileDevices.Tests
{
    public class WapProvisioningTests
    {
        private readonly string key = Names.Unique(@"Software\Wap");

        private string Document(string parms)
        {
            return "<wap-provisioningdoc><characteristic type=\"Registry\"><characteristic type=\"HKLM\\" + key + "\">"
                + parms + "</characteristic></characteristic></wap-provisioningdoc>";
        }

        [Fact]
        public void AppliesRegistrySettingsAndAnswersQueries()
        {
            WapProvisioning.ProcessConfigXML(Document("<parm name=\"Title\" value=\"A &amp; B\" datatype=\"string\"/><parm name=\"Count\" value=\"42\" datatype=\"integer\"/>"),
                WapProvisioning.ConfigFlags.Process);

            using (RegistryHelper helper = new RegistryHelper())
            {
                Assert.Equal(0, helper.OpenKey(RegistryHelper.HKEY_LOCAL_MACHINE, key));
                string title;
                uint count;
                Assert.Equal(0, helper.QueryStringValue("Title", out title));
                Assert.Equal("A & B", title);
                Assert.Equal(0, helper.QueryDwordValue("Count", out count));
                Assert.Equal(42u, count);
            }

            using (TempFolder folder = new TempFolder())
            {
                string file = folder.File("query.xml", Document("<parm-query name=\"Count\"/><parm-query name=\"Title\"/>"));
                string result = WapProvisioning.ProcessConfigFile(file, WapProvisioning.ConfigFlags.Process);
                Assert.Contains("<parm name=\"Count\" value=\"42\" datatype=\"integer\"/>", result);
                Assert.Contains("<parm name=\"Title\" value=\"A &amp; B\" datatype=\"string\"/>", result);
            }
        }

        [Fact]
        public void MalformedDocumentsAndMissingValuesThrow()
        {
            Assert.Throws<Win32Exception>(() => WapProvisioning.ProcessConfigXML("<wap-provisioningdoc><characteristic>", WapProvisioning.ConfigFlags.Process));
            Assert.Throws<Win32Exception>(() => WapProvisioning.ProcessConfigXML(Document("<parm-query name=\"Nothing\"/>"), WapProvisioning.ConfigFlags.Process));
        }
    }

    public class PerfLogTests
    {
        [Fact]
        public void ParsesAPerfLogIntoCsv()
        {
            using (TempFolder folder = new TempFolder())
            {
                string log = folder.File("perf.log", "100\tBoot\tstart\nnot a record\n250\tBoot\tdone\n");
                Assert.True(Perf.ParsePerfLog("Startup", log, true, false, false));
                string[] csv = File.ReadAllLines(Path.Combine(folder.Path, "Startup.csv"));
                Assert.Equal(new[] { "Scenario,Ticks,Session,Event", "Startup,100,Boot,\"start\"", "Startup,250,Boot,\"done\"" }, csv);
                Assert.False(Perf.ParsePerfLog("Startup", Path.Combine(folder.Path, "absent.log"), true, false, false));
            }
        }
    }

    public class TTrackerTests
    {
        [Fact]
        public void LogsTagsThreadsAndProcessesWhileEnabled()
        {
            using (TempFolder folder = new TempFolder())
            {
                string log = Path.Combine(folder.Path, "tracker.txt");
                uint session = TTrackerSession.TTRegisterForLogging(log);
                TTrackerSession.TTLoggingEnable(true);
                TTrackerSession.TTLogData(session, "threads-tag", TTrackerOptions.TTrackerThreads);
                TTrackerSession.TTLogData(session, "process-tag", TTrackerOptions.TTrackerProcess);
                TTrackerSession.TTLoggingEnable(false);
                TTrackerSession.TTLogData(session, "silent-tag", TTrackerOptions.TTrackerThreads | TTrackerOptions.TTrackerProcess);
                TTrackerSession.TTUnRegister(session);

                string text = File.ReadAllText(log);
                Assert.Contains("TAG threads-tag", text);
                Assert.Contains("THREAD ", text);
                Assert.Contains("PROCESS " + System.Diagnostics.Process.GetCurrentProcess().Id, text);
                Assert.DoesNotContain("silent-tag", text);
                Assert.Throws<Exception>(() => TTrackerSession.TTLogData(session, "closed", TTrackerOptions.TTrackerThreads));
                Assert.Throws<Exception>(() => TTrackerSession.TTRegisterForLogging(Path.Combine(folder.Path, "no/such/folder.txt")));
            }
        }

        [Fact]
        public void RegistersWithTheDefaultLogFile()
        {
            uint session = TTrackerSession.TTRegisterForLogging(null);
            TTrackerSession.TTUnRegister(session);
            Assert.True(File.Exists("MDPGTTracker.txt"));
            File.Delete("MDPGTTracker.txt");
        }
    }
}
