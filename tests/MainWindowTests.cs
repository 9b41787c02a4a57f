using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace FieldUpgrade.Tests
{
    public class MainWindowTests
    {
        static ToolStripMenuItem Item(FieldUpgradeForm form, string name)
        {
            return (ToolStripMenuItem)typeof(FieldUpgradeForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// Shows the main window as Program creates it, on an English system with no language saved.
        /// </summary>
        internal static FieldUpgradeForm Start()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            var storage = new ApplicationStorage();
            storage.Remove("Language");
            storage.Save();
            var form = new FieldUpgradeForm();
            form.Show();
            return form;
        }

        [Fact]
        public void StartsWithItsEnglishTexts()
        {
            using (var form = Start())
            {
                Assert.Equal("LANTEK Upgrade", form.Text);
                Assert.Equal("LANTEK Upgrade\nFrom:   \nTo:       ", form.labelUpgrade.Text);
            }
        }

        [Fact]
        public void UpgradeWantsEveryStepCheckedBeforeItLooksForATester()
        {
            Environment.SetEnvironmentVariable("FIELDUPGRADE_PORTS", null);
            Dialogs.Error = null;
            var captions = new List<string>();
            using (var form = Start())
            {
                Dialogs.Answer(checklist =>
                {
                    captions.Add(checklist.Text);
                    Dialogs.Answer(Dialogs.Click("OK", refusal => captions.Add(refusal.Text)));
                    Dialogs.Click("OK")(checklist);
                    Assert.True(checklist.Visible);
                    Dialogs.Click("Check All")(checklist);
                    Dialogs.Click("OK")(checklist);
                }, Dialogs.Click("OK", noTester => captions.Add(noTester.Text)));
                ((Button)typeof(FieldUpgradeForm).GetField("buttonUpgrade", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).PerformClick();

                // An upgrade window for no known tester type has nothing to start.
                var unknown = new Version(LantekType.Unknown, new Paths().UpgradeDirectory);
                Assert.False(new UpgradeForm(form.Location, form.labelUpgrade, ref unknown).StartUpgrade());
            }
            Assert.Null(Dialogs.Error);
            Assert.Equal(new[] { "USB Upgrade Checklist", "USB Upgrade Checklist", "LANTEK Upgrade" }, captions);
        }

        [Fact]
        public void TesterTypeButtonsNeedNoConnection()
        {
            using (var form = Start())
            {
                Func<string, RadioButton> button = name => (RadioButton)typeof(FieldUpgradeForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                button("radioButtonLantekI").Checked = true;
                button("radioButtonLantekII").Checked = true;
                Assert.True(button("radioButtonSerial").Checked);
            }
        }

        [Fact]
        public void AboutShowsTheToolAndItsVersion()
        {
            Dialogs.Error = null;
            string shown = null;
            using (var form = Start())
            {
                Dialogs.Answer(Dialogs.Click("OK", about => shown = string.Join("|", new[] { about.Text }.Concat(Dialogs.Controls(about).OfType<Label>().Select(label => label.Text)))));
                Item(form, "aboutToolStripMenuItem1").PerformClick();
            }
            Assert.Null(Dialogs.Error);
            Assert.Equal("About LANTEK Upgrade|LANTEK Field Upgrade Tool|Software version " + typeof(FieldUpgradeForm).Assembly.GetName().Version + "|All rights reserved.", shown);
        }

        [Fact]
        public void ChosenLanguageSwitchesTheWindowAndComesBackAtTheNextStart()
        {
            var form = Start();
            Item(form, "deutschToolStripMenuItem").PerformClick();
            Assert.Equal("LANTEK-Aktualisierung", form.Text);
            Assert.StartsWith("LANTEK-Aktualisierung\nVon:", form.labelUpgrade.Text);
            Assert.True(Item(form, "deutschToolStripMenuItem").Checked);
            Assert.False(Item(form, "englishToolStripMenuItem1").Checked);
            form.Close();

            using (var next = new FieldUpgradeForm())
            {
                next.Show();
                Assert.Equal("LANTEK-Aktualisierung", next.Text);
                Assert.True(Item(next, "deutschToolStripMenuItem").Checked);

                Item(next, "japaneseToolStripMenuItem1").PerformClick();
                Assert.Equal("LANTEK アップグレード", next.Text);
                Assert.True(Item(next, "japaneseToolStripMenuItem1").Checked);
                Assert.False(Item(next, "deutschToolStripMenuItem").Checked);
            }
        }

        [Fact]
        public void SaveAsCopiesTheNewestFirmwareWhereTheUserChose()
        {
            string folder = new Paths().UpgradeDirectory;
            string refusal = null;
            Dialogs.Error = null;
            using (var form = Start())
            {
                Dialogs.Answer(Dialogs.Click("OK", box => refusal = box.Text));
                Item(form, "saveAsToolStripMenuItem").PerformClick();
            }
            Assert.Equal("LANTEK Upgrade", refusal);

            string older = Firmware.Write(folder, "LT2_3.0.0.IDL", "3.0.0", 2);
            string newest = Firmware.Write(folder, "LT2_3.1.0.IDL", "3.1.0", 0);
            string target = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".IDL");
            try
            {
                using (var form = Start())
                {
                    Dialogs.Answer(dialog =>
                    {
                        Dialogs.Controls(dialog).OfType<ComboBox>().First(box => box.Text == "LT2_3.1.0.IDL").Text = target;
                        Dialogs.Click("Save")(dialog);
                    });
                    Item(form, "saveAsToolStripMenuItem").PerformClick();
                }
                Assert.Null(Dialogs.Error);
                Assert.Equal(File.ReadAllBytes(newest), File.ReadAllBytes(target));
            }
            finally
            {
                File.Delete(older);
                File.Delete(newest);
                File.Delete(target);
            }
        }
    }
}
