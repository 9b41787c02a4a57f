/*
 * Holds the keys used to look up interface text for menus, checklists, dialogs, cable prompts,
 * unplug and cancel steps and the about box; each constant is a lookup key, not displayed text.
 * Most values repeat their constant name exactly, so the key can be read from the name, with the
 * exceptions noted below.
 */
namespace FieldUpgrade.Constants {
    public class GUILabels {

        public const string File = "File";
        public const string Exit = "Exit";
        public const string SaveAs = "SaveAs";
        public const string Options = "Options";
        public const string CableType = "CableType";
        public const string SerialPort = "SerialPort";
        public const string Language = "Language";
        public const string Tools = "Tools";
        public const string Connect = "Connect";
        public const string Upgrade = "Upgrade";
        public const string ClearStatus = "ClearStatus";
        public const string Help = "Help";
        public const string About = "About";
        public const string SWVersion = "SWVersion";
        public const string Cable = "Cable";
        /// <summary>
        /// The constant name carries a Label suffix, but the key is just Serial, the same text as
        /// StringConstants.Serial.
        /// </summary>
        public const string SerialLabel = "Serial";
        /// <summary>
        /// ClearStatusButton is a separate key from ClearStatus, so the menu entry and the button
        /// look up different entries.
        /// </summary>
        public const string ClearStatusButton = "ClearStatusButton";
        public const string LANTEKUpgrade = "LANTEKUpgrade";
        /// <summary>
        /// The value differs from the name: it is spelled with lowercase letters after the first
        /// and ends with an exclamation mark, and lookups use exactly this text.
        /// </summary>
        public const string LANTEKRebooting = "LantekRebooting!";
        public const string Progress = "Progress";
        public const string Status = "Status";

        public const string CheckAll = "CheckAll";
        public const string ClearAll = "ClearAll";
        public const string USBUpgradeChecklist = "USBUpgradeChecklist";
        public const string SerialUpgradeChecklist = "SerialUpgradeChecklist";
        public const string MainScreenVisible = "MainScreenVisible";

        public const string OK = "OK";
        public const string Cancel = "Cancel";

        public const string BoxMustBeChecked = "BoxMustBeChecked";

        public const string AllTestsLoaded = "AllTestsLoaded";
        public const string PressShiftEscape = "PressShiftEscape";

        public const string ConnectUSBCable = "ConnectUSBCable";
        public const string ConnectSerialCable = "ConnectSerialCable";
        public const string PowerOnHandset = "PowerOnHandset";
        public const string ConnectACPower = "ConnectACPower";
        public const string UploadTests = "UploadTests";

        public const string UnpluggingUSBTitle = "UnpluggingUSBTitle";
        public const string USBUnplugDirections = "USBUnplugDirections";
        public const string USBPressEscape = "USBPressEscape";
        /// <summary>
        /// The value adds a Display prefix that the constant name lacks, so the key to look up is
        /// the longer string.
        /// </summary>
        public const string ShowsUSBUpgrade = "DisplayShowsUSBUpgrade";

        public const string SerialCancelUpgrade = "SerialCancelUpgrade";
        public const string USBCancelUpgrade = "USBCancelUpgrade";
        public const string CancelUpgrade = "CancelUpgrade";

        public const string AboutLANTEKUpgrade = "AboutLANTEKUpgrade";
        public const string LANTEKUpgradeTool = "LANTEKUpgradeTool";
        public const string DraneNia = "DraneNia";
        public const string AllRightsReserved = "AllRightsReserved";

    }
}
