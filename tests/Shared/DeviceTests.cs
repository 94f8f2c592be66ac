/*
 * Exercises the device-control, device-information, memory, disk and network helpers against the
 * machine running the tests. Readings are compared with host values such as /etc/machine-id, LANG,
 * Environment and folders under /Network. DeviceSetup.Get and DeviceSetup.Set read and change
 * device counters and flags directly. Counters are read before acting so the checks hold whatever
 * earlier runs left, and tests that change shared device state restore it in finally blocks.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using Microsoft.MobileDevices.SystemInformation;
using Microsoft.MobileDevices.Utils;
using Microsoft.WindowsCE.StandIns;
using Microsoft.WindowsCE.Utils;
using Xunit;

namespace Microsoft.MobileDevices.Tests
{
    public class DeviceControlTests
    {
        [Fact]
        public void ResetsReachTheDevice()
        {
            // The counters are read first so each check is relative: a device that has already
            // been reset many times still passes as long as each call adds exactly one.
            int hard = DeviceSetup.Get(IntPtr.Zero, DeviceSetup.Value.HardResets);
            int soft = DeviceSetup.Get(IntPtr.Zero, DeviceSetup.Value.SoftResets);

            Misc.HardReset();
            Assert.Equal(hard + 1, DeviceSetup.Get(IntPtr.Zero, DeviceSetup.Value.HardResets));
            // After a hard reset the test also expects the clean-reboot flag to read 1.
            Assert.Equal(1, DeviceSetup.Get(IntPtr.Zero, DeviceSetup.Value.CleanRebootFlag));
            Misc.SoftReset();
            Assert.Equal(soft + 1, DeviceSetup.Get(IntPtr.Zero, DeviceSetup.Value.SoftResets));
        }

        [Fact]
        public void RegistersAnAppToLaunchAtBoot()
        {
            // The value name is "Launch" joined with the number passed, so 83 lands in
            // Init\Launch83; the 260-character buffer leaves room for a full path.
            Misc.RegisterAppToLaunchAtBoot(@"\Windows\tester.exe", 83);
            StringBuilder launch = new StringBuilder(260);
            Assert.True(Registry.ReadRegString(Registry.HKEY_LOCAL_MACHINE, "Init", "Launch83", launch, launch.Capacity));
            Assert.Equal(@"\Windows\tester.exe", launch.ToString());
        }

        [Fact]
        public void CreatesShortcutsButNeverOverwrites()
        {
            using (TempFolder folder = new TempFolder())
            {
                string shortcut = Path.Combine(folder.Path, "Tester.lnk");
                // The expected file text puts the target's length before '#':
                // "\Windows\tester.exe" has 19 characters. A second call on the same path must
                // return false.
                Assert.True(Misc.SHCreateShortcut(shortcut, @"\Windows\tester.exe"));
                Assert.Equal(@"19#\Windows\tester.exe", File.ReadAllText(shortcut));
                Assert.False(Misc.SHCreateShortcut(shortcut, @"\Windows\other.exe"));
            }
        }
    }

    public class DeviceInformationTests
    {
        [Fact]
        public void AnswersFromTheDevice()
        {
            DeviceInformation device = DeviceInformation.Device;
            // machine-id holds 32 hex digits, and each pair at offset 2*i becomes one of 16 bytes,
            // e.g. "a1" gives 161. new Guid(byte[]) reads the first three groups little-endian, so
            // DeviceID must match that byte order, not the raw hex text.
            string machineId = File.ReadAllText("/etc/machine-id").Trim();
            byte[] id = new byte[16];
            for (int i = 0; i < 16; i++)
            {
                id[i] = Convert.ToByte(machineId.Substring(2 * i, 2), 16);
            }
            Assert.Equal(new Guid(id).ToString(), device.DeviceID);

            // LANG starting with ja_JP selects 1041, and anything else, including an unset LANG
            // through the "" fallback, selects 1033; "X4" renders these as 0411 and 0409.
            int lcid = (Environment.GetEnvironmentVariable("LANG") ?? "").StartsWith("ja_JP") ? 1041 : 1033;
            Assert.Equal(lcid.ToString(), device.Language);
            Assert.Equal(lcid.ToString("X4"), device.LanguageHex);
            Assert.Equal(Environment.OSVersion.ToString(), device.OSBuild);
            Assert.Equal("PocketPC", device.Platform);
            Assert.Equal(Environment.MachineName, device.Name);
            Assert.False(string.IsNullOrEmpty(device.Product));
            // Architecture names starting with "Arm" map to ARMV7, and every other one maps to
            // X86.
            bool arm = System.Runtime.InteropServices.RuntimeInformation.OSArchitecture.ToString().StartsWith("Arm");
            Assert.Equal(arm ? DeviceInformation.CpuType.ARMV7 : DeviceInformation.CpuType.X86, device.Cpu);
            Assert.Equal(new Rectangle(0, 0, 240, 320), device.ScreenSize);
            // Language is expected to be read-only: assigning it throws NotSupportedException.
            Assert.Throws<NotSupportedException>(() => device.Language = "1033");
        }

        [Fact]
        public void GestureSupportFollowsTheDevice()
        {
            // A new DeviceInformation is built for each check so each reading follows the flag as
            // it was set just before.
            Assert.True(new DeviceInformation().GestureSupport);
            DeviceSetup.Set(IntPtr.Zero, DeviceSetup.Value.GesturesOff, 1);
            try
            {
                Assert.False(new DeviceInformation().GestureSupport);
                // Any nonzero GesturesOff value, 50 as well as 1, is expected to turn support off.
                DeviceSetup.Set(IntPtr.Zero, DeviceSetup.Value.GesturesOff, 50);
                Assert.False(new DeviceInformation().GestureSupport);
            }
            finally
            {
                // Restoring 0 leaves gestures on for later tests, because the flag is kept by the
                // device and not by the instances built here.
                DeviceSetup.Set(IntPtr.Zero, DeviceSetup.Value.GesturesOff, 0);
            }
        }
    }

    public class MemoryAndDiskTests
    {
        [Fact]
        public void MemoryStatusComesFromTheHost()
        {
            Memory.MEMORYSTATUS status = new Memory.MEMORYSTATUS();
            Memory.GlobalMemoryStatus(ref status);
            // dwLength is expected to report the 32-byte size of the structure.
            Assert.Equal(32u, status.dwLength);
            Assert.True(status.dwTotalPhys > 0);
            // Available amounts must be at least 1 and no more than their totals; the memory load
            // is a percentage from 0 to 100.
            Assert.InRange(status.dwAvailPhys, 1u, status.dwTotalPhys);
            Assert.InRange(status.dwMemoryLoad, 0u, 100u);
            Assert.InRange(status.dwAvailVirtual, 1u, status.dwTotalVirtual);
        }

        [Fact]
        public void DiskFreeSpaceOfAFolder()
        {
            using (TempFolder folder = new TempFolder())
            {
                DiskFreeSpace space = new DiskFreeSpace(folder.Path);
                DriveInfo drive = new DriveInfo(folder.Path);
                Assert.True(space.TotalNumberOfBytes > 0);
                // Free bytes on the volume must lie between the bytes available to the caller and
                // the volume total.
                Assert.InRange(space.TotalNumberOfFreeBytes, space.FreeBytesAvailable, space.TotalNumberOfBytes);
                // The constructor rejects a folder that does not exist with ArgumentException.
                Assert.Throws<ArgumentException>(() => new DiskFreeSpace(Path.Combine(folder.Path, "missing")));
            }
        }
    }

    public class NetworkTests
    {
        [Fact]
        public void MountsSharesOnTheNextFreeMountPoint()
        {
            // Device paths use backslashes, while the host sees the same folders as
            // /Network/mountPointN. The loop finds the lowest N not yet taken: with mountPoint0
            // and mountPoint1 present it stops at 2.
            int free = 0;
            while (Directory.Exists("/Network/mountPoint" + free))
            {
                free++;
            }
            try
            {
                // Each mount is expected to take the next free index and return its device path.
                Assert.Equal(@"\Network\mountPoint" + free, Network.MountNetworkShare(@"\\server\share", "Network", "user", "secret"));
                Assert.True(Directory.Exists("/Network/mountPoint" + free));
                // Folders after the share name, here \a\b, are appended to the returned mount
                // path.
                Assert.Equal(@"\Network\mountPoint" + (free + 1) + @"\a\b", Network.MountNetworkShare(@"\\srv-1\share\a\b", "Network", "user", "secret"));
                Assert.Equal(@"\Network\mountPoint" + (free + 2), Network.MountNetworkShare(@"\\build-01\drop", "Network", "user", "secret"));
                // A file where the mount folder would go makes the connection fail.
                File.WriteAllText("/Network/mountPoint" + (free + 3), "");
                // The blocking file sits at free+3, the index the next mount would take.
                Assert.Throws<Microsoft.WindowsCE.Win32API.Win32APIException>(() => Network.MountNetworkShare(@"\\server\share", "Network", "user", "secret"));
            }
            finally
            {
                // Cleanup removes the blocking file and the three mount folders, so a later run
                // starts its scan from the same index.
                File.Delete("/Network/mountPoint" + (free + 3));
                Directory.Delete("/Network/mountPoint" + free);
                Directory.Delete("/Network/mountPoint" + (free + 1));
                Directory.Delete("/Network/mountPoint" + (free + 2));
            }
        }
    }
}
