/*
 * Holds the shared numbers and strings of the upgrade tool: handset kinds, step and error codes
 * that the serial code reports as progress, millisecond delays and size limits, the serial
 * commands with their line endings, the reply text the code looks for, and error key names. The
 * classes have no behaviour; SerialDevice reads them while it identifies a tester and sends
 * upgrade files.
 */
namespace FieldUpgrade.Constants
{
    /// <summary>
    /// The order of HandsetType matters: Display comes first, so it is the handset a tester has
    /// until its identity reply says otherwise.
    /// </summary>
    public class Lantek
    {
        public enum HandsetType { Display, Remote }
    }
    /// <summary>
    /// These codes stand in for a percentage. SerialDevice passes them to ReportProgress, and
    /// SerialProgressChanged copies each one into Progress, so a reader of Progress sees the
    /// current step. SuccessfulUpgrade, 100, is the value left after a good upgrade.
    /// </summary>
    public class TransferState
    {
        public const int NoError = 0;
        #region Serial
        public const int StartSerialUpgrade = 1;
        public const int SendFirstFile = 2;
        public const int TesterRebooting = 3;
        public const int SendSecondFile = 4;
        public const int FileTransfering = 5;
        public const int SendOneFile = 6;
        public const int FileTransferOK = 7;
        #endregion

        #region SerialError
        /// <summary>
        /// When Error is not NoError, SerialUpgradeCompleted sets Progress to SerialError (99). The
        /// exact failure code after the upgrade is therefore kept only in Error, not in Progress.
        /// </summary>
        public const int SerialPortError = 89;
        public const int ErrorSending1stFile = 90;
        public const int DidNotGetTrueResponse = 91;
        public const int DidNotGetUploadResponse = 92;
        public const int ErrorSending2ndFile = 93;
        public const int SerialError = 99;
        #endregion

        #region USB
        /// <summary>
        /// The USB steps rise in tens from 10 to 90, so their order can be read straight from their
        /// values.
        /// </summary>
        public const int StartUSBUpgrade = 10;
        public const int CopyFirstFile = 20;
        public const int FirstFileDone = 30;
        public const int CopySecondFile = 40;
        public const int ValidatingFiles = 60;
        public const int APPDataMatches = 70;
        public const int OSDataMatches = 80;
        public const int FilesOverwritten = 90;
        #endregion

        #region USBError
        public const int UpgradeFilesNotFound = 61;
        public const int ErrorWritingAppTmpFile = 62;
        public const int ErrorWritingOSTmpFile = 63;
        public const int AppDataMismatch = 64;
        public const int OSDataMismatch = 65;
        public const int FatalFileIOError = 66;
        public const int USBError = 89;
        #endregion
        public const int SuccessfulUpgrade = 100;
    }
    public class Constant
    {
        /// <summary>
        /// These values are milliseconds, given to Thread.Sleep and SetTimeout.
        /// </summary>
        public const int QtrSecond = 250;
        public const int HalfSecond = 500;
        public const int OneSecond = 1000;
        /// <summary>
        /// This is a count, not milliseconds. SerialDevice makes up to this many reads, one second
        /// apart, while it waits for the upload reply, and up to this many reads for the final
        /// reply.
        /// </summary>
        public const int SecondsWaitingForReboot = 60;
        public const int WaitForUSBFileTransfer = 39;
        /// <summary>
        /// SerialUpgrade throws away any final reply shorter than this many characters, so a short
        /// fragment cannot count as success.
        /// </summary>
        public const int FiveCharacters = 5;
        /// <summary>
        /// SerialSendFile reports a transfer step only after more than this many bytes have gone
        /// since its last report.
        /// </summary>
        public const int SixtyFourK = 65536;
        /// <summary>
        /// This is the piece size in SerialSendFileInSections. For example, a 600000-byte file is
        /// sent as two pieces of 262144 bytes and a last piece of 75712 bytes.
        /// </summary>
        public const int TwoFiftySixK = 262144;
        public const int ProgressTaskInterval = 1000;
        public const int ProgressUpdateInterval = 4;        // 4 seconds each update tick
        public const int USBProgressStep = 6;               // usb115.bin file is 115K bytes, with a 16Kb buffer requires 7.2 loops, 7th is for last bytes read
        public const int SerialProgressStep = 2;            // Each interval is 0.25K characters read
        public const int UpgradeBatteryThreshold = 3000;
    }
    public class Command
    {
        /// <summary>
        /// The line ending is part of each command. The identity and login commands end in a
        /// carriage return, while the upgrade commands fus, fust and fus3 end in a line feed.
        /// </summary>
        public const string IDN = "IDN?\r";
        public const string Hello = "Hello\r";
        public const string Exit = "exit\r";
        public const string FUS = "fus\n";
        public const string FUST = "fust\n"; 
        public const string FUS3 = "fus3\n";
        public const string NEInfo = "neinfo\r";
        public const string FEInfo = "feinfo\r";
        public const string Info = "info\r";
    }
    public class Reply
    {
        /// <summary>
        /// True and OK must equal a whole read exactly. Upload and NotInGzip are searched for
        /// anywhere inside a read.
        /// </summary>
        public const string Huh = "Huh?";
        public const string UnitInUSBMode = "Unit is in USB";
        public const string True = "True";
        public const string OK = "ok";
        public const string Upload = "upload";
        public const string NotInGzip = "not in gzip";
        public const string DisplayHandset = "DH";
        public const string RemoteHandset = "RH";
        public const string SerialNumber = "SN";
        public const string CableShark = "CableShark";
        public const string Lantek = "Ideal Industries";
        public const string LantekPro = "LANTEK PRO";
        public const string Catalyst = "LT8";
        public const string Information = "Information";
    }
    public class Errors
    {
        /// <summary>
        /// Each value is the same text as its member name.
        /// </summary>
        public const string CantFindUpgradeFile = "CantFindUpgradeFile";
        public const string ErrorWritingAppTmpFile = "ErrorWritingAppTmpFile";
        public const string ErrorWritingOSTmpFile = "ErrorWritingOSTmpFile";
        public const string AppDataMismatch = "AppDataMismatch";
        public const string OSDataMismatch = "OSDataMismatch";
        public const string FatalFileIOError = "FatalFileIOError";
        public const string ErrorSending1stFile = "ErrorSending1stFile";
        public const string ErrorSending2ndFile = "ErrorSending2ndFile";
        public const string NoConnection = "NoConnection";
        public const string FileIOError = "FileIOError";

        public const string SerialPortError = "SerialPortError";
        public const string SerialUpgradeError = "SerialUpgradeError";
        public const string SerialUpgradeErrorII = "SerialUpgradeErrorII";
        public const string SerialPortErrorMsg = "SerialPortErrorMsg";
        public const string DidNotGetTrueResponse = "DidNotGetTrueResponse";
        public const string DidNotGetUploadResponse = "DidNotGetUploadResponse";
        public const string ConnectACPowerError = "ConnectACPower";
    }
}
