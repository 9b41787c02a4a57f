/*
 * Runs the serial firmware upgrade end to end. Each test launches a bash script that creates ports
 * in its own temporary directory, points FIELDUPGRADE_PORTS at them, and then drives either the
 * main window's upgrade button or SerialDevice and Utility directly. The constructor writes two
 * firmware files into the upgrade directory. Dispose kills the spawned processes and deletes those
 * files and the temporary tree. Dialog answers are queued with Dialogs.Answer before the call that
 * opens the dialogs, in the order the dialogs appear. Connection and battery checks run under a
 * bounded Task wait, so a silent port fails the test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
using System.Windows.Forms;
using FieldUpgrade.Constants;
using WCSC.Commdrv;
using Xunit;

namespace FieldUpgrade.Tests
{
    /// <summary>
    /// The type II upgrade against the stand-in tester (stubs/serial-tester.sh) on a
    /// pseudo-terminal. The tests block instead of awaiting: Mono posts a worker's progress to the
    /// thread that first used Windows Forms, so every test stays on the runner's thread.
    /// </summary>
    public class SerialUpgradeTests : IDisposable
    {
        /// <summary>
        /// A new Guid per test instance keeps each test's ports, storage and tester info apart from
        /// every other run.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        /// <summary>
        /// The script, its info template and the "en" resource files are all read from the folder
        /// of the assembly that holds Paths.
        /// </summary>
        readonly string here = Path.GetDirectoryName(typeof(Paths).Assembly.Location);
        readonly Paths paths = new Paths();
        readonly string older;
        readonly string newest;
        Process tester;
        Process other;

        public SerialUpgradeTests()
        {
            Dialogs.Error = null;
            // The "en" file-based resources are loaded so that Localizer lookups give the button
            // captions and dialog titles the tests click and compare.
            Localizer.Strings = ResourceManager.CreateFileBasedResourceManager("en", here, null);
            // Two versions are written so the upgrade has to pick one, and the first test expects
            // the 3.1.2 file to be the one sent.
            older = Firmware.Write(paths.UpgradeDirectory, "LT2_3.0.9.IDL", "3.0.9", 3);
            newest = Firmware.Write(paths.UpgradeDirectory, "LT2_3.1.2.IDL", "3.1.2", 0);
        }

        string Storage
        {
            get { return Path.Combine(root, "storage"); }
        }

        string Ports
        {
            get { return Path.Combine(root, "ports"); }
        }

        void StartTester(string acLine)
        {
            string info = Path.Combine(root, "tester.info");
            Directory.CreateDirectory(root);
            // The template's "AC = 1" line is swapped for the test's line, so "AC = 0" makes the
            // tester report running on battery.
            File.WriteAllText(info, File.ReadAllText(Path.Combine(here, "serial-tester.info")).Replace("AC = 1", acLine));
            string ports = Ports;
            // Each argument is quoted because the temporary paths may contain spaces; the script
            // gets the ports folder, the storage folder and the info file.
            tester = Process.Start(new ProcessStartInfo("bash", string.Format("\"{0}\" \"{1}\" \"{2}\" \"{3}\"", Path.Combine(here, "serial-tester.sh"), ports, Storage, info)) { UseShellExecute = false });
            // The variable is set only after the script has created at least one port entry, so
            // the application never scans an empty folder.
            Assert.True(Dialogs.WaitFor(() => Directory.Exists(ports) && Directory.GetFileSystemEntries(ports).Any(), 10));
            Environment.SetEnvironmentVariable("FIELDUPGRADE_PORTS", ports);
        }

        [Fact]
        public void UpgradeButtonSendsTheNewestFirmwareAndGivesTheWindowBack()
        {
            StartTester("AC = 1");
            var prompts = new List<string>();
            using (var form = MainWindowTests.Start())
            {
                // The height is kept to check that the window returns to its size after the
                // progress display.
                int height = form.Height;
                // The handlers answer, in order: the checklist, the found prompt, the from-to
                // prompt, the progress window (left alone) and the final dialog. The texts of the
                // last three are recorded.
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
                // The timer disposes itself before throwing, so it fires at most once.
                stuck.Tick += (sender, e) => { stuck.Dispose(); throw new TimeoutException("The upgrade window never returned"); };
                stuck.Start();
                ((Button)typeof(FieldUpgradeForm).GetField("buttonUpgrade", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).PerformClick();
                stuck.Dispose();

                Assert.Null(Dialogs.Error);
                Assert.True(form.Enabled);
                Assert.Equal(height, form.Height);
            }
            // The final dialog has an empty title.
            Assert.Equal(new[] { "LANTEK Upgrade", "Upgrade LANTEK II", "" }, prompts);
            byte[] firmware = File.ReadAllBytes(newest);
            // The file is padded with 0x1A bytes to the next multiple of 1024. For example, 2500
            // bytes gives 2500 % 1024 = 452, then 1024 - 452 = 572 bytes added, 3072 in total. An
            // exact multiple gives (1024 - 0) % 1024 = 0, so nothing is added.
            byte[] padded = firmware.Concat(Enumerable.Repeat((byte)0x1A, (1024 - firmware.Length % 1024) % 1024)).ToArray();
            Assert.Equal(padded, File.ReadAllBytes(Path.Combine(Storage, "upgrade.tgz")));
            // The working copy made in the upgrade directory has to be gone once the transfer
            // ends.
            Assert.False(File.Exists(paths.UpgradeDirectory + "upgrade.tgz"));
        }

        [Fact]
        public void TesterOnBatteryIsRefusedAndNothingIsSent()
        {
            StartTester("AC = 0");
            var versions = new Version(LantekType.LantekII, paths.UpgradeDirectory);
            var device = new SerialDevice(paths, versions);
            string messages = string.Empty;
            Assert.True(device.Connect(ref messages), messages);
            // "Yes" confirms the upgrade, and the failure dialog's title is checked before "OK"
            // closes it.
            Dialogs.Answer(Dialogs.Click("Yes"), Dialogs.Click("OK", dialog => Assert.Equal("Serial Upgrade Failed", dialog.Text)));
            Assert.False(device.Transfer(TransferDirectionT.Download, ref messages));
            Assert.Null(Dialogs.Error);
            Assert.False(File.Exists(Path.Combine(Storage, "upgrade.tgz")));
        }

        /// <summary>
        /// Another device behind a "Gadget Serial" port, before the tester's: it answers "Huh?" to
        /// every line.
        /// </summary>
        void StartOtherDevice()
        {
            // The expected messages show this COM3 port failing identification before the tester
            // on COM5 connects.
            string port = Path.Combine(Ports, "Gadget Serial (COM3)");
            // socat links a raw pty at the port path and answers every line read from it.
            other = Process.Start(new ProcessStartInfo("socat", string.Format("pty,raw,echo=0,link=\"{0}\" \"SYSTEM:while read -r l; do echo Huh?; done,pty,echo=0,icrnl\"", port)) { UseShellExecute = false });
            Assert.True(Dialogs.WaitFor(() => File.Exists(port), 10));
        }

        [Fact]
        public void AnotherDeviceOnAGadgetPortIsPassedOverForTheTester()
        {
            StartTester("AC = 1");
            StartOtherDevice();
            var device = new SerialDevice(paths, new Version(LantekType.LantekII, paths.UpgradeDirectory));
            string messages = string.Empty;
            // Connect writes into the captured local, and running it on a task lets the 90-second
            // bound apply.
            Task<bool> connect = Task.Run(() => device.Connect(ref messages));
            Assert.True(connect.Wait(TimeSpan.FromSeconds(90)));
            Assert.True(connect.Result, messages);
            Assert.Equal("LANTEK II COM3: The LANTEK could not be identified.\nLANTEK II connected to COM5\n", messages);
        }

        [Fact]
        public void TransferWithoutFirmwareOrWithAFailedCopyFails()
        {
            StartTester("AC = 1");
            var device = new SerialDevice(paths, new Version(LantekType.LantekII, paths.UpgradeDirectory));
            string messages = string.Empty;
            Assert.True(device.Connect(ref messages), messages);

            string firmware = paths.UpgradeDirectory;
            // The trailing separator is needed because file paths are built by appending names to
            // UpgradeDirectory.
            paths.UpgradeDirectory = Path.Combine(root, "empty") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(paths.UpgradeDirectory);
            Assert.Equal(TransferState.SerialError, Upgrade(device));

            paths.UpgradeDirectory = firmware;
            // A directory with the working copy's name makes the copy fail. Dispose removes it
            // afterwards.
            Directory.CreateDirectory(firmware + "upgrade.tgz");
            Assert.Equal(TransferState.SerialError, Upgrade(device));
        }

        /// <summary>
        /// Confirms the upgrade and waits for the worker's last code.
        /// </summary>
        static int Upgrade(SerialDevice device)
        {
            string messages = string.Empty;
            // Resetting Progress makes the wait below see only this run's final code.
            device.Progress = 0;
            Dialogs.Answer(Dialogs.Click("Yes"));
            Assert.True(device.Transfer(TransferDirectionT.Download, ref messages), messages);
            // Transfer returns true once the worker starts, so the outcome is polled until one of
            // the two final codes appears.
            Assert.True(Dialogs.WaitFor(() => device.Progress == TransferState.SerialError || device.Progress == TransferState.SuccessfulUpgrade, 30));
            return device.Progress;
        }

        [Fact]
        public void BatteryCheckEndsWithoutAnACValueOrAnyAnswer()
        {
            // With "AC{1}" the tester's answers no longer carry the "AC = " value.
            StartTester("AC{1}");
            var utility = new Utility();
            Assert.False(BatteryLevelOK(utility, 5, LantekType.LantekII));

            // An empty regular file under the COM3 name opens as a port that never answers.
            File.WriteAllText(Path.Combine(Ports, "Gadget Serial (COM3)"), string.Empty);
            Assert.False(BatteryLevelOK(utility, 3, LantekType.LantekII));
            Assert.False(BatteryLevelOK(utility, 3, LantekType.LantekI));
        }

        static bool BatteryLevelOK(Utility utility, int com, LantekType type)
        {
            // The connection is built directly, and the 500 timeout bounds each read so the check
            // can end without any answer.
            var serial = new SerialDevice.SerialConnection { lib = new CdrvLibNet() };
            Assert.Equal(CdrvLibNet.CommStatus.NoError, serial.lib.OpenComPort(com, 1024, 1024));
            serial.lib.SetTimeout(500);
            Task<bool> check = Task.Run(() => utility.BatteryLevelOK(serial, type));
            Assert.True(check.Wait(TimeSpan.FromSeconds(60)));
            return check.Result;
        }

        public void Dispose()
        {
            foreach (Process process in new[] { tester, other }.Where(p => p != null))
            {
                // The external kill is awaited first, then the process gets up to 5000 ms to exit
                // before cleanup.
                Process.Start("kill", process.Id.ToString()).WaitForExit();
                process.WaitForExit(5000);
            }
            if (Directory.Exists(paths.UpgradeDirectory + "upgrade.tgz"))
                Directory.Delete(paths.UpgradeDirectory + "upgrade.tgz", true);
            File.Delete(older);
            File.Delete(newest);
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }
    }
}
