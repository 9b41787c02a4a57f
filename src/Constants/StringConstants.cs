/*
 * Collects literals that are not looked up per language: product names, upgrade-folder and
 * help-page path fragments, file names and a few message keys, plus a newline character in a
 * separate holder class.
 */
using System;
namespace FieldUpgrade.Constants {
    public class StringConstants {
        public const string LANTEK = "LANTEK";
        public const string LANTEKII = "LANTEKII";
        /// <summary>
        /// Same fragment that the Paths constructor appends to the program directory, leading and
        /// trailing backslash included.
        /// </summary>
        public const string FieldUpgradeDir = @"\FieldUpgrade\";
        public const string HelpFile = @"/FieldUpgrade_Help.htm";
        public const string Version = "Version";
        public const string VersionFile = "VERSION.TXT";
        public const string LANTEKDisk = "LANTEK_DISK";
        public const string FileCopyFilename = "\\filemove.avi";
        public const string Serial = "Serial";
        public const string Error = "Error";
        public const string NotRespondingOn = "NotRespondingOn";
        public const string ConnectedTo = "ConnectedTo";
        public const string Validating = "Validating";
        public const string BatteryVoltage = "EndInfo.battv";
        public const string From = "From";
        public const string To = "To";
    }

    public class Defines {
        public const char LF = '\n';
    }
}
