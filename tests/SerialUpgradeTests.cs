using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Resources;
using FieldUpgrade.Constants;
using Xunit;

namespace FieldUpgrade.Tests
{
    /// <summary>
    /// The type II upgrade through SerialDevice, joined as UpgradeForm joins it, against the
    /// stand-in tester (stubs/serial-tester.sh) on a pseudo-terminal.
    /// </summary>
    public class SerialUpgradeTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        readonly string here = Path.GetDirectoryName(typeof(Paths).Assembly.Location);
        readonly Paths paths = new Paths();
        readonly string older;
        readonly string newest;
        Process tester;

        public SerialUpgradeTests()
        {
            Dialogs.Error = null;
            Localizer.Strings = ResourceManager.CreateFileBasedResourceManager("en", here, null);
            older = Firmware.Write(paths.UpgradeDirectory, "LT2_3.0.9.IDL", "3.0.9", 3);
            newest = Firmware.Write(paths.UpgradeDirectory, "LT2_3.1.2.IDL", "3.1.2", 0);
        }

        string Storage
        {
            get { return Path.Combine(root, "storage"); }
        }

        SerialDevice ConnectToTester(string acPower)
        {
            string info = Path.Combine(root, "tester.info");
            Directory.CreateDirectory(root);
            File.WriteAllText(info, File.ReadAllText(Path.Combine(here, "serial-tester.info")).Replace("AC = 1", "AC = " + acPower));
            string ports = Path.Combine(root, "ports");
            tester = Process.Start(new ProcessStartInfo("bash", string.Format("\"{0}\" \"{1}\" \"{2}\" \"{3}\"", Path.Combine(here, "serial-tester.sh"), ports, Storage, info)) { UseShellExecute = false });
            Assert.True(Dialogs.WaitFor(() => Directory.Exists(ports) && Directory.GetFileSystemEntries(ports).Any(), 10));
            Environment.SetEnvironmentVariable("FIELDUPGRADE_PORTS", ports);

            var versions = new Version(LantekType.LantekII, paths.UpgradeDirectory);
            var device = new SerialDevice(paths, versions);
            string messages = string.Empty;
            Assert.True(device.Connect(ref messages), messages);
            Assert.Equal("COM5", device.Name);
            Assert.Equal("3.0.3", versions.TesterVersion);
            Assert.Equal("3.1.2", versions.UpgradeVersion);
            return device;
        }

        [Fact]
        public void UpgradeSendsTheNewestFirmwareToTheTester()
        {
            SerialDevice device = ConnectToTester("1");
            string messages = string.Empty;
            Dialogs.Answer(Dialogs.Click("Yes"));
            Assert.True(device.Transfer(TransferDirectionT.Download, ref messages));
            Assert.True(Dialogs.WaitFor(() => !device.TransferInProgress && device.Progress == TransferState.SuccessfulUpgrade, 60));
            Assert.Null(Dialogs.Error);
            Assert.Equal(TransferState.NoError, device.Error);

            byte[] firmware = File.ReadAllBytes(newest);
            byte[] padded = firmware.Concat(Enumerable.Repeat((byte)0x1A, (1024 - firmware.Length % 1024) % 1024)).ToArray();
            Assert.Equal(padded, File.ReadAllBytes(Path.Combine(Storage, "upgrade.tgz")));
            Assert.False(File.Exists(paths.UpgradeDirectory + "upgrade.tgz"));
            device.Close(false);
        }

        [Fact]
        public void TesterOnBatteryIsRefusedAndNothingIsSent()
        {
            SerialDevice device = ConnectToTester("0");
            string messages = string.Empty;
            Dialogs.Answer(Dialogs.Click("Yes"), Dialogs.Click("OK", dialog => Assert.Equal("Serial Upgrade Failed", dialog.Text)));
            Assert.False(device.Transfer(TransferDirectionT.Download, ref messages));
            Assert.Null(Dialogs.Error);
            Assert.False(File.Exists(Path.Combine(Storage, "upgrade.tgz")));
        }

        public void Dispose()
        {
            if (tester != null)
            {
                Process.Start("kill", tester.Id.ToString()).WaitForExit();
                tester.WaitForExit(5000);
            }
            File.Delete(older);
            File.Delete(newest);
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }
    }
}
