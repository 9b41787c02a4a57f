using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using FieldUpgrade.Constants;
using Xunit;

namespace FieldUpgrade.Tests
{
    /// <summary>
    /// The type II upgrade against the stand-in tester (stubs/serial-tester.sh) on a
    /// pseudo-terminal.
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

        void StartTester(string acPower)
        {
            string info = Path.Combine(root, "tester.info");
            Directory.CreateDirectory(root);
            File.WriteAllText(info, File.ReadAllText(Path.Combine(here, "serial-tester.info")).Replace("AC = 1", "AC = " + acPower));
            string ports = Path.Combine(root, "ports");
            tester = Process.Start(new ProcessStartInfo("bash", string.Format("\"{0}\" \"{1}\" \"{2}\" \"{3}\"", Path.Combine(here, "serial-tester.sh"), ports, Storage, info)) { UseShellExecute = false });
            Assert.True(Dialogs.WaitFor(() => Directory.Exists(ports) && Directory.GetFileSystemEntries(ports).Any(), 10));
            Environment.SetEnvironmentVariable("FIELDUPGRADE_PORTS", ports);
        }

        [Fact]
        public void UpgradeButtonSendsTheNewestFirmwareAndGivesTheWindowBack()
        {
            StartTester("1");
            var prompts = new List<string>();
            using (var form = MainWindowTests.Start())
            {
                int height = form.Height;
                Dialogs.Answer(checklist =>
                {
                    Dialogs.Click("Check All")(checklist);
                    Dialogs.Click("OK")(checklist);
                },
                Dialogs.Click("Yes", found => prompts.Add(found.Text)),
                Dialogs.Click("Yes", fromTo => prompts.Add(fromTo.Text)),
                progress => { },
                Dialogs.Click("OK", done => prompts.Add(done.Text)));
                // Under Mono a tick's exception leaves the modal loops, so a window that never
                // gives control back fails the test instead of hanging it.
                var stuck = new Timer { Interval = 120000 };
                stuck.Tick += (sender, e) => { stuck.Dispose(); throw new TimeoutException("The upgrade window never returned"); };
                stuck.Start();
                ((Button)typeof(FieldUpgradeForm).GetField("buttonUpgrade", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).PerformClick();
                stuck.Dispose();

                Assert.Null(Dialogs.Error);
                Assert.True(form.Enabled);
                Assert.Equal(height, form.Height);
            }
            Assert.Equal(new[] { "LANTEK Upgrade", "Upgrade LANTEK II", "" }, prompts);
            byte[] firmware = File.ReadAllBytes(newest);
            byte[] padded = firmware.Concat(Enumerable.Repeat((byte)0x1A, (1024 - firmware.Length % 1024) % 1024)).ToArray();
            Assert.Equal(padded, File.ReadAllBytes(Path.Combine(Storage, "upgrade.tgz")));
            Assert.False(File.Exists(paths.UpgradeDirectory + "upgrade.tgz"));
        }

        [Fact]
        public void TesterOnBatteryIsRefusedAndNothingIsSent()
        {
            StartTester("0");
            var versions = new Version(LantekType.LantekII, paths.UpgradeDirectory);
            var device = new SerialDevice(paths, versions);
            string messages = string.Empty;
            Assert.True(device.Connect(ref messages), messages);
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
