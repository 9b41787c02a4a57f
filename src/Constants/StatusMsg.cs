/*
 * Keys for status and error messages about connection, USB or serial upgrades, version checks,
 * cancellation and reboot, kept apart from the menu and dialog labels. Each value is a lookup key
 * rather than message text, and apart from one case difference the value matches its constant
 * name.
 */
namespace FieldUpgrade.Constants {
    public class StatusMsg {

        public const string LANTEKIIUSBOnly = "LANTEKIIUSBOnly";
        public const string UpgradeToLANTEKI = "UpgradeToLANTEKI";
        public const string UpgradeToLANTEKII = "UpgradeToLANTEKII";
        public const string UpgradeLANTEKI = "UpgradeLANTEKI";
        public const string UpgradeLANTEKII = "UpgradeLANTEKII";
        public const string CheckingConnection = "CheckingConnection";
        public const string ConnectionEstablished = "ConnectionEstablished";
        public const string ConnectionStatus = "ConnectionStatus";
        /// <summary>
        /// The key keeps a lowercase c in connected while the constant name capitalises it, so a
        /// case-sensitive lookup must use this exact spelling.
        /// </summary>
        public const string NoTestersConnected = "NoTestersconnected";
        public const string RebootLANTEK = "RebootLANTEK";
        public const string USBUpgrade = "USBUpgrade";
        public const string SerialUpgrade = "SerialUpgrade";
        public const string USBUpgradeComplete = "USBUpgradeComplete";
        public const string SerialUpgradeComplete = "SerialUpgradeComplete";
        public const string ZModemFileTransfer = "ZModemFileTransfer";
        public const string Done = "Done";
        public const string CancelUpgradeTitle = "CancelUpgradeTitle";
        public const string UpgradeCancelled = "UpgradeCancelled";
        public const string USBUpgradeFailed = "USBUpgradeFailed";
        public const string NoUSBUpgrade = "NoUSBUpgrade";
        public const string SerialUpgradeFailed = "SerialUpgradeFailed";
        public const string TesterRebootingMsg = "TesterRebootingMsg";
        public const string LANTEKRebootingPanel = "LANTEKRebootingPanel";
        public const string ValidatingFiles = "ValidatingFiles";
        public const string UpgradeFinished = "UpgradeFinished";
        public const string LANTEKConnectedTo = "LANTEKConnectedTo";

        public const string SerialPortUSBConnected = "SerialPortUSBConnected";
        public const string SerialPortUSBRemoved = "SerialPortUSBRemoved";

        public const string DriveFoundAt = "DriveFoundAt";
        public const string LANTEKMounted = "LANTEKMounted";
        public const string LANTEKStorageRemoved = "LANTEKStorageRemoved";
        public const string LANTEKIIDisconnected = "LANTEKIIDisconnected";

        public const string LANTEKInUSBMode = "LANTEKInUSBMode";
        /// <summary>
        /// PressShiftAndEscape is distinct from GUILabels.PressShiftEscape, whose key omits And;
        /// the two are separate lookup keys.
        /// </summary>
        public const string PressShiftAndEscape = "PressShiftAndEscape";
        public const string VersionFileMissing = "VersionFileMissing";
        public const string VersionFileMismatch = "VersionFileMismatch";
        /// <summary>
        /// The three version-file keys, Missing, Mismatch and NotFound, are each their own lookup
        /// entry.
        /// </summary>
        public const string VersionFileNotFound = "VersionFileNotFound";
        public const string UpgradeVersionTitle = "UpgradeVersionTitle";
        public const string CantFind = "CantFind";
        public const string UpgradeFiles = "UpgradeFiles";
        public const string InUpgradeDirectory = "InUpgradeDirectory";
        public const string FileNotFound = "FileNotFound";
        public const string NeedToUpgrade30First = "NeedToUpgrade30First";
        public const string TwoUpgradesRequired = "TwoUpgradesRequired";
        public const string Failedtoconnect = "Failedtoconnect";

        public const string Inserted = "Inserted";
        public const string Removed = "Removed";

        /// <summary>
        /// The baud figure is part of the key text itself, so a different rate would need its own
        /// key.
        /// </summary>
        public const string SettingBaudRateto115200 = "SettingBaudRateto115200";
    }
}
