using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Xunit;

namespace FieldUpgrade.Tests
{
    /// <summary>
    /// The rules the upgrade jobs rest on: versions, identity replies, drive letters and settings.
    /// </summary>
    public class RuleTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + Path.DirectorySeparatorChar;

        public RuleTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        string WriteText(string name, string text)
        {
            File.WriteAllText(folder + name, text);
            return folder + name;
        }

        [Fact]
        public void VersionsAreReadFromImagesTextFilesAndTheNewestIDL()
        {
            var version = new Version(LantekType.Unknown, folder);
            Assert.Equal("3.1.0", version.ReadVersionImage(Firmware.Write(folder, "app.img", "3.1.0", 0)));
            Assert.Equal("2.7", version.ReadVersionImage(WriteText("os.img", new string('x', 120) + "\nVersion 2.7\n")));
            Assert.Equal("", version.ReadVersionImage(WriteText("none.img", new string('x', 120))));

            Assert.Equal("2.10", version.ReadVersionFile(WriteText("version.txt", "LANTEK Version 2.10\r\n")));
            Assert.Equal("1.5", version.ReadVersionFile(WriteText("plain.txt", "1.5 build 7\r\n")));
            Assert.Equal("", version.ReadVersionFile(folder + "missing.txt"));

            Firmware.Write(folder, "LT2_3.0.1.IDL", "3.0.1", 5);
            Firmware.Write(folder, "LT2_3.2.0.IDL", "3.2.0", 1);
            Firmware.Write(folder, "LT2_9.9.9.BIN", "9.9.9", 0);
            Assert.Equal("3.2.0", version.ReadVersion3(folder));
        }

        [Fact]
        public void CheckVersionFollowsTheTesterType()
        {
            Firmware.Write(folder, "app.img", "2.9", 0);
            Firmware.Write(folder, "LT2_3.2.0.IDL", "3.2.0", 0);

            var typeOne = new Version(LantekType.LantekI, folder);
            typeOne.UpgradeVersion = string.Empty;
            Assert.True(typeOne.CheckVersion(folder));
            Assert.Equal("2.9", typeOne.UpgradeVersion);

            var typeTwo = new Version(LantekType.LantekII, folder);
            typeTwo.UpgradeVersion = string.Empty;
            Assert.True(typeTwo.CheckVersion(folder));
            Assert.Equal("3.2.0", typeTwo.UpgradeVersion);

            typeTwo.TesterType = LantekType.Unknown;
            typeTwo.TesterVersion = "3.0.3";
            Assert.False(typeTwo.CheckVersion(folder));
            Assert.Equal(string.Empty, typeTwo.TesterVersion);
            Assert.Equal(string.Empty, typeTwo.UpgradeVersion);

            Directory.CreateDirectory(folder + "os");
            Firmware.Write(folder + "os", "sharkos.img", "2.8", 0);
            var osOnly = new Version(LantekType.LantekI, folder + "os" + Path.DirectorySeparatorChar);
            Assert.True(osOnly.CheckVersion(folder + "os"));
            Assert.Equal("2.8", osOnly.UpgradeVersion);

            Directory.CreateDirectory(folder + "empty");
            var noImages = new Version(LantekType.LantekII, folder + "empty" + Path.DirectorySeparatorChar);
            Assert.False(noImages.CheckVersion(folder + "empty"));
        }

        [Fact]
        public void VersionThreeStartsAtThreeForTheTesterAndAboveThreeForTheUpgrade()
        {
            var version = new Version(LantekType.Unknown, folder);
            version.TesterVersion = "3.0";
            version.UpgradeVersion = "3.0";
            Assert.True(version.TesterIsVersion_3());
            Assert.False(version.UpgradeIsVersion_3());

            version.TesterVersion = "2.95";
            version.UpgradeVersion = "3.05";
            Assert.False(version.TesterIsVersion_3());
            Assert.True(version.UpgradeIsVersion_3());

            version.TesterVersion = string.Empty;
            Assert.True(version.TesterIsVersion_3());

            // A machine whose culture writes a decimal comma reads the point all the same.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                version.TesterVersion = "2.95";
                version.UpgradeVersion = "2.95";
                Assert.False(version.TesterIsVersion_3());
                Assert.False(version.UpgradeIsVersion_3());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void IdentityRepliesFillTheTester()
        {
            var utility = new Utility();
            var typeOne = new SerialDevice.SerialConnection();
            utility.ParseIdentify(ref typeOne, "Ideal Industries CableShark 500 (Version V2.10) SN 4711 DH 7");
            Assert.Equal("Lantek 500", typeOne.tester.model);
            Assert.Equal(2, typeOne.tester.modelcode);
            Assert.Equal("2.10", typeOne.tester.version);
            Assert.Equal("4711", typeOne.tester.serialnumber);
            Assert.Equal(Constants.Lantek.HandsetType.Display, typeOne.tester.handset);
            Assert.Equal(7, typeOne.tester.tests);

            var typeTwo = new SerialDevice.SerialConnection();
            utility.ParseIdentify(ref typeTwo, "Information\nModel_Number = 712100\nSerial_Number = 46538468\nHND = Far\nFWversion = 3.0.3\nAC = 1\n");
            Assert.Equal(Constants.Lantek.HandsetType.Remote, typeTwo.tester.handset);
            Assert.Equal("LANTEKII 712100", typeTwo.tester.model);
            Assert.Equal("46538468", typeTwo.tester.serialnumber);
            Assert.Equal("3.0.3", typeTwo.tester.version);
            Assert.True(typeTwo.tester.AC);

            var onBattery = new SerialDevice.SerialConnection();
            utility.ParseIdentify(ref onBattery, "Information\nHND = Near\nAC = 0\n");
            Assert.Equal(Constants.Lantek.HandsetType.Display, onBattery.tester.handset);
            Assert.False(onBattery.tester.AC);
        }

        [Fact]
        public void TheLowestSetBitNamesTheDrive()
        {
            var paths = new Paths();
            Assert.Equal(@"E:\", paths.GetDrive(0x10));
            Assert.Equal(@"C:\", paths.GetDrive(0x14));
            Assert.Equal(string.Empty, paths.GetDrive(0));
        }

        [Fact]
        public void SavedSettingsAreThereAfterReLoad()
        {
            var saved = new ApplicationStorage();
            string value = Guid.NewGuid().ToString();
            saved["RuleTests"] = value;
            Assert.Equal("", saved.Save());

            var other = new ApplicationStorage();
            other["RuleTests"] = "changed";
            other.ReLoad();
            Assert.Equal(value, other["RuleTests"]);

            // A value that cannot be saved leaves the saved file as it was.
            other["RuleTests.unsaved"] = new Unserializable();
            Assert.NotEqual("", other.Save());
            Assert.Equal(value, new ApplicationStorage()["RuleTests"]);
        }

        class Unserializable
        {
        }
    }
}
