/*
 * Runs a firmware upgrade of a tester over a serial port through the CdrvLibNet library. Connect
 * walks the system's port list, identifies a tester on each matching COM port and stores the
 * result in the one shared SerialConnection. Transfer asks the user to confirm, makes sure the
 * link runs at 115200 baud and has AC power, and then starts a BackgroundWorker. The worker picks
 * SerialUpgradeVersion3 or SerialUpgrade by Type, and both report TransferState codes.
 * SerialProgressChanged keeps the latest code in Progress, and SerialUpgradeCompleted replaces it
 * with 99 or 100 when the worker ends.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Threading;
using System.ComponentModel;
using System.Security.AccessControl;
using System.Security.Principal;

using WCSC.Commdrv;

namespace FieldUpgrade
{
    using Constants;

    public class SerialDevice : IDevice
    {
        /// <summary>
        /// Holds the state of one port and the tester on it. One instance sits in Connection and is
        /// handed by ref to getBaudRate and Identify, which fill in baudrate, connected, usb_mode
        /// and tester.
        /// </summary>
        public class SerialConnection
        {
            public Paths Pathnames;
            public CdrvLibNet lib;
            public int com;
            public string portname;
            public int baudrate;
            public string driver;
            /// <summary>
            /// getBaudRate sets this when the tester replies that it is in USB mode.
            /// </summary>
            public bool usb_mode;
            public bool connected;
            /// <summary>
            /// Holds a TransferState code, read and written through the Error property.
            /// </summary>
            public int error;
            public Tester tester;
        }
        /// <summary>
        /// Identification data filled in by Util.ParseIdentify. Only a Display handset, which is
        /// also the default, gets the reboot and upload phase.
        /// </summary>
        public struct Tester
        {
            public Lantek.HandsetType handset;
            public int tests;
            public string model;
            public int modelcode;
            public string serialnumber;
            public string version;
            public bool AC;
        }
        /// <summary>
        /// True only while CheckPorts is walking the port list.
        /// </summary>
        private bool checking_ports;
        /// <summary>
        /// Holds the last TransferState code from the worker, not a percentage.
        /// </summary>
        private int progress;
        private bool InProgress;
        private SerialConnection Connection;
        private BackgroundWorker backgroundSerial;
        private Utility Util;
        private string message = String.Empty;
        /// <summary>
        /// Chooses the protocol. LantekII, the default, uses login and shell commands; LantekI uses
        /// the Hello, IDN and fus commands.
        /// </summary>
        public LantekType type = LantekType.LantekII;
        private Version Versions;
        /// <summary>
        /// Starts as the upgrade folder from the paths. TransferTask may switch it to the version 3
        /// subfolder for a LantekI tester.
        /// </summary>
        private string upgradeDirectory;
        
        /// <summary>
        /// Resets the connection fields before any port is used. It then connects the worker so
        /// that its progress and completion events update progress, and its DoWork runs
        /// TransferTask.
        /// </summary>
        public SerialDevice(Paths paths, Version versions)
        {
            upgradeDirectory = paths.UpgradeDirectory;
            checking_ports = false;
            InProgress = false;
            progress = 0;
            Connection = new SerialConnection();
            Connection.lib = new CdrvLibNet();
            Connection.Pathnames = paths;
            Util = new Utility();
            Versions = versions;
            type = LantekType.LantekII;
            
            // This call writes into Connection, so it has to come after Connection is created.
            InitializeConnection();
            
            backgroundSerial = new BackgroundWorker();
            backgroundSerial.WorkerReportsProgress = true;
            backgroundSerial.RunWorkerCompleted += new RunWorkerCompletedEventHandler(SerialUpgradeCompleted);
            backgroundSerial.ProgressChanged += new ProgressChangedEventHandler(SerialProgressChanged);
            backgroundSerial.DoWork += new DoWorkEventHandler(TransferTask);
        }
        /// <summary>
        /// Sends a newline, then reads and sleeps delay ms until a read is exactly the shell prompt
        /// or comes back empty. It returns true in every case, so the caller cannot tell which of
        /// the two ended the wait.
        /// </summary>
        private bool WaitForPrompt(int delay)
        {
            Application.DoEvents();
            string reply = string.Empty;
            Connection.lib.PutString("\n");
            do
            {
                reply = Connection.lib.GetString();
                Thread.Sleep(delay);
            } while (!reply.Equals(":/mnt/nanda> ") && !reply.Equals(string.Empty));
            Thread.Sleep(delay);
            return true;
        }

        #region Public methods
        /// <summary>
        /// Clears messages and builds a new library if closePort dropped the old one, then searches
        /// the ports. If no tester is found it shows the collected messages. If one is found it
        /// copies the tester's version into Versions, where Transfer uses it in its confirm dialog.
        /// </summary>
        public bool Connect(ref string messages)
        {
            messages = string.Empty;           
            if (null == Connection.lib)                                     // Library uses too much memory, lets build a new one
                Connection.lib = new CdrvLibNet();
            bool status = CheckPorts(ref messages);
            if (status == false)
                MessageBox.Show(messages, Constants.Localizer.Strings.GetString("ConnectionStatus"));
            else
                Versions.TesterVersion = Connection.tester.version;
            return status;
        }
        /// <summary>
        /// With reboot true, only the reboot command is sent and the port stays open. With reboot
        /// false, closePort releases the port and the library.
        /// </summary>
        public void Close(bool reboot)
        {
            if (reboot)
                Reboot();
            else
                closePort();
        }
        /// <summary>
        /// Returns false if the user declines, the port is not connected, the link cannot reach
        /// 115200 baud, the user cancels because of stored tests, or AC power is missing. Otherwise
        /// it starts the worker and returns true at once, before the upgrade is done, so callers
        /// must poll Progress to see the outcome.
        /// </summary>
        public bool Transfer(TransferDirectionT direction, ref string messages)
        {
            messages = string.Empty;
            string header;
            if (Connection.connected)
            {
                // The text of the dialog title depends on Type.
                header = (Type == LantekType.LantekI) ? Constants.Localizer.Strings.GetString("LANTEK") : Constants.Localizer.Strings.GetString("LANTEKII");
                string message = Constants.Localizer.Strings.GetString("Upgrade") + ' ' +
                                 Constants.Localizer.Strings.GetString("From") + ' ' +
                                 Versions.TesterVersion + ' ' + 
                                 Constants.Localizer.Strings.GetString("To") + ' ' + 
                                 Versions.UpgradeVersion + '?';
                DialogResult status = MessageBox.Show(message, Constants.Localizer.Strings.GetString("Upgrade") + ' ' + header, MessageBoxButtons.YesNo);
                if (status == DialogResult.No)
                {
                    closePort();
                    return false;
                }
            }
            else
            {
                closePort();
                return false;
            }

            // A tester found at a lower rate is told to switch to 115200. The rate is then checked
            // every 2 seconds, up to six times, which is about 12 seconds in all.
            if (115200 != Connection.baudrate)          // It's been a while since we've ben here, so let's check our connection
            {
                Connection.lib.PutString("baud 115200\n");
                for (int i = 0; i < 6; i++)
                {
                    Thread.Sleep(2000);
                    getBaudRate(ref Connection);
                    if (Connection.baudrate == 115200)
                        break;
                }
                // If no check finds 115200, the upgrade stops here and the port is left open.
                if (Connection.baudrate != 115200)
                {
                    MessageBox.Show(Constants.Localizer.Strings.GetString("Failedtoconnect"));
                    return false;
                }
            }
            if (Connection.connected)
            {
                if (Connection.tester.AC)
                {
                    // A display handset with stored tests gets two Yes/No prompts. Answering Yes
                    // to either one ends the upgrade, with the port still open.
                    if (Connection.tester.handset == Lantek.HandsetType.Display && Connection.tester.tests > 0)
                    {
                        DialogResult status = MessageBox.Show(Constants.Localizer.Strings.GetString("SerialCancelUpgrade"), Constants.Localizer.Strings.GetString("CancelUpgradeTitle"), MessageBoxButtons.YesNo);
                        if (status == DialogResult.Yes)
                            return false;
                        System.Windows.Forms.DialogResult reply = MessageBox.Show(Constants.Localizer.Strings.GetString("CancelUpgrade"), Constants.Localizer.Strings.GetString("CancelUpgradeTitle"), MessageBoxButtons.YesNo);
                        if (DialogResult.Yes == reply)
                            return false;
                    }
                    // Runs TransferTask on a worker thread and returns at once.
                    backgroundSerial.RunWorkerAsync(direction);
                }
                else
                {
                    // Without AC power the upgrade is refused and the port is closed.
                    MessageBox.Show(Constants.Localizer.Strings.GetString("ConnectACPower"), Constants.Localizer.Strings.GetString("SerialUpgradeFailed"));
                    closePort();
                    return false;
                }
            }
            return Connection.connected;
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// True only while TransferTask is running.
        /// </summary>
        public bool TransferInProgress
        {
            get { return InProgress; }
            set { InProgress = value; }
        }
        public int Progress
        {
            get { return progress; }
            set { progress = value; }
        }
        public string Name
        {
            get { return Connection.portname; }
            set { Connection.portname = value; }
        }
        public bool IsConnected
        {
            get { return Connection.connected; }
            set { Connection.connected = value; }
        }
        public LantekType Type
        {
            get { return type; }
            set { type = value; }
        }
        public string Message
        {
            get { return message; }
            set { message = value; }
        }
        public int Error
        {
            get { return Connection.error; }
            set { Connection.error = value; }
        }
        #endregion 
        #region Private doers
        /// <summary>
        /// Runs on the worker thread. The error is preset to SerialError, and a throw sets
        /// SerialPortError, so that an exception ends as a failure in SerialUpgradeCompleted.
        /// </summary>
        private void TransferTask(object sender, DoWorkEventArgs e)
        {
            Connection.error = TransferState.SerialError;
            InProgress = true;
            try
            {
                // LantekII sends one .IDL file. Every other type uses the two-image path in
                // SerialUpgrade.
                if (type == LantekType.LantekII)
                {
                    SerialUpgradeVersion3(ref message);
                }
                else
                {
                    // When the upgrade is version 3, a LantekI tester must first take the files
                    // from the version 3 subfolder. The folder is therefore switched before
                    // SerialUpgrade looks for app.img and sharkos.img.
                    if (Versions.UpgradeIsVersion_3())
                    {
                        MessageBox.Show(Constants.Localizer.Strings.GetString("NeedToUpgrade30First"), Constants.Localizer.Strings.GetString("TwoUpgradesRequired"));
                        upgradeDirectory = Connection.Pathnames.UpgradeDirectory + Connection.Pathnames.DirectoryVersion3;
                    }
                    SerialUpgrade(Connection.lib, upgradeDirectory, ref message);
                }
            }
            catch
            {
                Connection.error = TransferState.SerialPortError;
                backgroundSerial.ReportProgress(TransferState.SerialPortError);
            }
            // This runs after the catch as well, so InProgress is false again even when the
            // upgrade threw.
            InProgress = false;
        }
        /// <summary>
        /// Tries each rate from 115200 down to 9600. Only LantekI sets the port rate; LantekII
        /// sends a newline at whatever rate the port already has, so a first answer records 115200.
        /// </summary>
        private void getBaudRate(ref SerialConnection serial)
        {
            string reply = string.Empty;
            int[] BaudRates = { 115200, 57600, 38400, 19200, 9600 };
            for (int i = 0; i < BaudRates.Length; i++)
            {
                if (type == LantekType.LantekI)
                {
                    serial.lib.SetBaud(BaudRates[i]);
                    serial.lib.PutString("Hello\r");
                }
                else
                {
                    serial.lib.PutString("\n");
                }
                System.Threading.Thread.Sleep(Constant.HalfSecond);
                // The timeout limits the next GetString to half a second, and a read that throws
                // counts as no reply.
                serial.lib.SetTimeout(Constant.HalfSecond);
                try
                {
                    reply = serial.lib.GetString();
                }
                catch
                {
                    reply = string.Empty;
                }
                // A "Huh?" reply means the tester is talking, so the search stops at this rate.
                if (0 == reply.CompareTo("Huh?"))
                {
                    serial.connected = true;
                    serial.baudrate = BaudRates[i];
                    return;
                }
                else if (reply.Contains("Unit is in USB"))
                {
                    serial.usb_mode = true;
                    serial.connected = true;
                    serial.baudrate = BaudRates[i];
                }
                // A "Hello" reply closes the port and ends the search without marking it
                // connected.
                if (0 == reply.CompareTo("Hello"))
                {
                    serial.lib.CloseComPort();
                    return;
                }
            }
        }
        /// <summary>
        /// Opens the port with 1024-byte buffers, finds the baud rate, then sends the identity
        /// commands for the current type and parses the reply with Util.ParseIdentify. On every
        /// failure path it adds a reason to messages and leaves connected false.
        /// </summary>
        private void Identify(ref SerialConnection serial, ref string messages)
        {
            CdrvLibNet.CommStatus comm;
            string reply = string.Empty;
            string all = string.Empty;
            comm = serial.lib.OpenComPort(serial.com, 1024, 1024);
            switch (comm)
            {
                case CdrvLibNet.CommStatus.NoError:
                case CdrvLibNet.CommStatus.Opened:
                    getBaudRate(ref serial);
                    if (serial.connected)
                    {
                        string marker;
                        if (type == LantekType.LantekI)
                        {
                            serial.lib.PutString("IDN?\r");
                            // Reads every 300 ms and joins the parts until a read comes back
                            // empty, so the whole IDN reply is gathered before it is parsed.
                            do
                            {
                                System.Threading.Thread.Sleep(300);
                                reply = serial.lib.GetString();
                                all = all + reply;
                            } while ((0 < reply.Length));
                            Util.ParseIdentify(ref serial, all);
                            // Only model codes 1 to 4 are accepted. A code such as 0 or 5 cancels
                            // the upgrade, although the text check below still adds its own line
                            // to messages.
                            if (serial.tester.modelcode < 1 || serial.tester.modelcode > 4)
                            {
                                messages = messages + Constants.Localizer.Strings.GetString("Modelnotrecognized") + '\n' + Constants.Localizer.Strings.GetString("UpgradeCancelled");
                                serial.connected = false;
                            }
                            // The joined reply must contain the manufacturer text checked here.
                            // Without it, connected is cleared.
                            if (all.Contains("Ideal"))
                            {
                                messages = messages + "LANTEK " + serial.tester.version + " " + Constants.Localizer.Strings.GetString("ConnectedTo") + " " + serial.portname + " @ " + serial.baudrate + " baud\n";
                            }
                            else
                            {
                                serial.connected = false;
                                messages = messages + "LANTEK " + Constants.Localizer.Strings.GetString("ConnectedTo") + " " + serial.portname + " @ " + serial.baudrate + " baud\n" + Constants.Localizer.Strings.GetString("Identificationfailed") + '\n';
                            }
                        }
                        else
                        {
                            // The collecting loop below stops only once the marker text appears.
                            // If NearEnd shows up, the marker changes from FWversion to Tests.
                            marker = "FWversion";
                            serial.lib.PutString("exit\r");                               // Turn Catalyst Annex user off
                            serial.lib.PutString("login IdealLantekII\r");
                            // This loop and the next two share one limit of 20 reads without the
                            // expected text, so a device that never sends it fails identification.
                            int tries = 0;
                            do
                            {
                                System.Threading.Thread.Sleep(Constant.QtrSecond);
                                reply = serial.lib.GetString();
                            } while (!(reply.Contains("successful login")) && ++tries < 20);
                            serial.lib.PutString("info\r");
                            do
                            {
                                System.Threading.Thread.Sleep(Constant.QtrSecond);
                                reply = serial.lib.GetString();
                            } while (!(reply.Contains("Information")) && ++tries < 20);
                            // Keeps reading while data still arrives, even past 20 tries. Once a
                            // read is empty, it stops when the marker is present or the shared
                            // limit is reached. For example, if tries is 15 after the first two
                            // loops, at most five more empty reads happen.
                            do
                            {
                                all = all + reply + '\n';
                                System.Threading.Thread.Sleep(Constant.QtrSecond);
                                reply = serial.lib.GetString();
                                if (all.Contains("NearEnd"))
                                    marker = "Tests";
                            } while (reply.Length > 0 || (!all.Contains(marker) && ++tries < 20));
                            if (all.Contains(marker))
                            {
                                Util.ParseIdentify(ref serial, all);
                                messages = messages + "LANTEK II " + Constants.Localizer.Strings.GetString("ConnectedTo") + " " + serial.portname + "\n";
                            }
                            else
                            {
                                messages = messages + "LANTEK II " + serial.portname + ": " + Constants.Localizer.Strings.GetString("Identificationfailed") + '\n';
                                // closePort clears connected and drops the library. CheckPorts
                                // builds a new library before it identifies the next matching
                                // port.
                                serial.portname = string.Empty;
                                serial.lib.CloseComPort();
                                closePort();
                            }
                        }
                    }
                    else
                    {
                        messages = messages + "LANTEK " + Constants.Localizer.Strings.GetString("NotRespondingOn") + " " + serial.portname + '\n';
                        serial.portname = string.Empty;
                        serial.lib.CloseComPort();
                        closePort();
                    }
                    break;
                default:
                    // Any open status other than NoError or Opened is reported by its enum name.
                    messages = messages + Constants.Localizer.Strings.GetString("SerialPortError") + comm.ToString() + '\n';
                    closePort();
                    break;
            }
        }
        /// <summary>
        /// Clears the port and tester fields. usb_mode, handset, modelcode and AC are not changed
        /// here.
        /// </summary>
        private void InitializeConnection()
        {
            Connection.connected = false;
            Connection.portname = string.Empty;
            Connection.com = 0;
            Connection.baudrate = 0;
            Connection.driver = string.Empty;
            Connection.error = TransferState.NoError;
            Connection.tester.tests = 0;
            Connection.tester.model = string.Empty;
            Connection.tester.serialnumber = string.Empty;
            Connection.tester.version = string.Empty;
        }
        private bool Busy()
        {
            return checking_ports;
        }
        /// <summary>
        /// Walks the "Ports" device list from index 0 until EnumerateDevices returns nonzero. It
        /// calls Identify for each description that names a gadget serial COM port, but only while
        /// type is LantekII. Each match overwrites the shared connection fields, so a later port
        /// can replace or clear the result of an earlier one.
        /// </summary>
        private bool CheckPorts(ref string messages)
        {
            uint index;

            // Local Variables 
            index = 0;
            StringBuilder retBuffer = new StringBuilder(string.Empty);
            messages = string.Empty;
            checking_ports = true;
            Connection.portname = string.Empty;

            while (0 == DevInfo.DeviceInfo.EnumerateDevices(index++, "Ports", retBuffer))
            {
                string buffer = retBuffer.ToString();
                // Trimming the closing parenthesis leaves the COM name at the end. For example,
                // "Gadget Serial (COM7)" gives portname "COM7" and the digit string "7".
                string description = buffer.TrimEnd(new[] { ')' });
                if (description.Contains("Gadget Serial") && description.Contains("COM") && type == LantekType.LantekII)
                {
                    int j = description.IndexOf("COM");
                    Connection.portname = description.Substring(j);
                    string snum = description.Substring(j + 3);
                    // Cuts the digit string at its first non-digit, so "12x" becomes "12".
                    foreach (char ch in snum)
                    {
                        if (!Char.IsDigit(ch))
                        {
                            snum = snum.Substring(0, snum.IndexOf(ch));
                            break;
                        }
                    }
                    Connection.com = System.Convert.ToInt32(snum, 10);
                    Connection.driver = description;
                    // A port that failed before this one has dropped the library.
                    if (null == Connection.lib)
                        Connection.lib = new CdrvLibNet();
                    Identify(ref Connection, ref messages);
                }
            }
            // If nothing connected, the messages from failed ports are kept. Only an empty message
            // gets the general NoConnection text.
            if (false == Connection.connected)
            {
                if (string.Empty == messages)
                    messages = Constants.Localizer.Strings.GetString("NoConnection");
                Connection.portname = string.Empty;
            }
            checking_ports = false;
            return Connection.connected;
        }
        /// <summary>
        /// Uses the newest file whose name contains ".IDL" in the upgrade folder. For LantekII it
        /// is copied to upgrade.tgz and sent under that name, and the copy is deleted afterward. If
        /// no file is found, nothing is sent and the upgrade fails.
        /// </summary>
        public void SerialUpgradeVersion3(ref string message)
        {
            CdrvLibNet serial = Connection.lib;
            FileInfo upgradeFile = null;
            Connection.error = TransferState.NoError;
            DirectoryInfo folder = new DirectoryInfo(Connection.Pathnames.UpgradeDirectory);
            FileInfo[] files = folder.GetFiles();
            long FileDateTime = 0;
            foreach (FileInfo f in files)
            {
                if (f.Name.Contains(".IDL"))
                {
                    // The comparison is strictly greater, so among files with the same write time
                    // the first one listed is used.
                    if (f.LastWriteTime.Ticks > FileDateTime)
                    {
                        FileDateTime = f.LastWriteTime.Ticks;
                        upgradeFile = f;
                    }
                }
            }
            if (upgradeFile != null && upgradeFile.Name.Contains(".IDL"))
            {
                if (type == LantekType.LantekII)
                {
                    FileInfo delete_file = new FileInfo(folder.FullName + "upgrade.tgz");
                    if (delete_file.Exists)
                        delete_file.Delete();                               // Delete old "upgrade.tgz" file, if there is one
                    upgradeFile.CopyTo(folder.FullName + "upgrade.tgz");       // Copy from the actual file name to "upgrade.tgz"
                    upgradeFile = new FileInfo(folder.FullName + "upgrade.tgz");
                }
                // UpgradeFile keeps this full path, and SendFiles below reads it from there.
                Connection.Pathnames.UpgradeFile = upgradeFile.DirectoryName + '\\' + upgradeFile.Name;
            }

            if (upgradeFile == null)
            {
                Connection.error = TransferState.SerialError;
                return;
            }
            // The read-only flag is cleared before the file is sent and deleted.
            if (upgradeFile.IsReadOnly)
                upgradeFile.IsReadOnly = false;
            serial.FlushReceiveBuffer();
            serial.FlushTransmitBuffer();
            // The worker thread keeps Highest priority for the rest of the transfer, because
            // nothing here sets it back.
            Thread.CurrentThread.Priority = ThreadPriority.Highest;
            string reply;
            if (type == LantekType.LantekI)
            {
                message = message + "LanTEK I\n";
                // fus3 has to be answered by exactly "True" within one second, or nothing is sent.
                serial.PutString("fus3\n");
                Thread.Sleep(Constant.OneSecond);
                reply = serial.GetString();
                if (reply == "True")
                {
                    backgroundSerial.ReportProgress(TransferState.SendFirstFile);
                    CdrvLibNet.CommStatus status = SerialSendFile(serial, upgradeFile.FullName);

                    if (status != CdrvLibNet.CommStatus.NoError)
                    {
                        message = message + Constants.Localizer.Strings.GetString("ErrorSending1stFile");
                        Connection.error = TransferState.ErrorSending1stFile;
                        backgroundSerial.ReportProgress(TransferState.SerialError);
                        return;
                    }
                }
                else
                {
                    message = message + Constants.Localizer.Strings.GetString("DidNotGetTrueResponse");
                    Connection.error = TransferState.DidNotGetTrueResponse;
                    backgroundSerial.ReportProgress(TransferState.SerialError);
                    return;
                }
                // Only a display handset waits for upload, with up to 60 one-second reads. Here,
                // running out of reads is not an error, and no second file is sent before
                // SuccessfulUpgrade is reported.
                if (Connection.tester.handset == Lantek.HandsetType.Display)
                {
                    backgroundSerial.ReportProgress(TransferState.TesterRebooting);
                    for (int i = 0; i < Constant.SecondsWaitingForReboot; i++)
                    {
                        reply = serial.GetString();
                        if (reply.Contains(Constants.Reply.Upload))
                            break;
                        else
                            reply = string.Empty;
                        Thread.Sleep(Constant.OneSecond);
                    }
                }
                backgroundSerial.ReportProgress(TransferState.SendSecondFile);
                Thread.Sleep(Constant.HalfSecond);
                backgroundSerial.ReportProgress(TransferState.SuccessfulUpgrade);
            }
            else            // Lantek II
            {
                // Logs in, opens a shell, remounts the storage read-write, changes into it and
                // starts the lrz receiver, with a one-second pause after each command. The .tgz
                // copy is then sent with 1K Xmodem.
                backgroundSerial.ReportProgress(TransferState.SendOneFile);
                
                // Serial reads in this path may wait up to 5000 ms.
                serial.SetTimeout(5000);
                serial.PutString("login IdealLantekII\n");
                Thread.Sleep(Constant.OneSecond);
                serial.PutString("shell\n");
                Thread.Sleep(Constant.OneSecond);
                serial.PutString("mount  -o remount,rw /mnt/nanda\n");
                Thread.Sleep(Constant.OneSecond);
                serial.PutString("cd /mnt/nanda\n");
                Thread.Sleep(Constant.OneSecond);
                serial.PutString("lrz -ZbquyB 0x100000\n");
                backgroundSerial.ReportProgress(TransferState.FileTransfering);
                Thread.Sleep(Constant.OneSecond);
                CdrvLibNet.CommStatus status = serial.SendFiles(CdrvLibNet.FileXferProt.Xmodem1k, Connection.Pathnames.UpgradeFile, false);
                if (status != CdrvLibNet.CommStatus.NoError)
                {
                    Connection.error = TransferState.SerialPortError;
                    backgroundSerial.ReportProgress(TransferState.SerialPortError);
                    upgradeFile.Delete();      // Delete "upgrade.tgz"
                    return;
                }
                backgroundSerial.ReportProgress(TransferState.TesterRebooting);
                // This two-second pause comes before success is reported.
                Thread.Sleep(2000);
                backgroundSerial.ReportProgress(TransferState.SuccessfulUpgrade);
            }
            upgradeFile.Delete();      // Delete "upgrade.tgz"
        }          
        /// <summary>
        /// Disposes the worker, drops the library instance and marks the tester not connected.
        /// After this, Connect must create a new library before any further serial call.
        /// </summary>
        private void closePort()
        {
            // The worker is disposed on every close, including the decline paths in Transfer.
            backgroundSerial.Dispose();
            try
            {
                Connection.lib.SetTimeout(0);
                Connection.lib.CloseComPort();
            }
            catch (Exception ex)
            {
                // A failure to close is shown to the user. The finally block still drops the
                // library and clears connected.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Application.DoEvents();
                Thread.Sleep(Constant.QtrSecond);
                Connection.lib = null;
                Connection.connected = false;
                GC.Collect();
            }
        }         
        /// <summary>
        /// Waits for the shell prompt, reading every 100 ms, then sends a reboot that starts after
        /// a two-second delay. The port is not closed.
        /// </summary>
        private void Reboot()
        {
            WaitForPrompt(100);
            Connection.lib.PutString("sleep 2;reboot\n");   // Shut down Genie PAN
            Thread.Sleep(100);
        }
        #region --- Lantek2 Windows Serial ---
        /// <summary>
        /// Two-image path. It sends fust first; if the reply is ok, app.img goes out in 256K
        /// pieces. Otherwise it sends fus, which must be answered by True, and sends sharkos.img
        /// whole. A display handset must then report upload within 60 reads, after which app.img is
        /// sent whole. Success depends on a final reply.
        /// </summary>
        public void SerialUpgrade(CdrvLibNet serial, string upgradeFolder, ref string message)
        {
            progress = 0;

            FileInfo app = new FileInfo(upgradeFolder + "app.img");
            FileInfo os = new FileInfo(upgradeFolder + "sharkos.img");
            // If either image is missing, the user is told and the method returns. Error is still
            // SerialError from TransferTask, so the completion handler sets 99.
            if (!app.Exists || !os.Exists)
            {
                MessageBox.Show(Constants.Localizer.Strings.GetString("CantFind") + Constants.Localizer.Strings.GetString("UpgradeFiles") + Constants.Localizer.Strings.GetString("InUpgradeDirectory"));
                return;
            }
            if (app.IsReadOnly)
                app.IsReadOnly = false;
            if (os.IsReadOnly)
                os.IsReadOnly = false;

            serial.FlushReceiveBuffer();
            serial.FlushTransmitBuffer();
            serial.PutString("fust\n");
            Thread.Sleep(Constant.HalfSecond);
            
            string buffer = serial.GetString();
            CdrvLibNet.CommStatus status;
            // ok must be the entire read taken half a second after fust.
            if (buffer == Constants.Reply.OK)
            {
                backgroundSerial.ReportProgress(TransferState.SendFirstFile);
                status = SerialSendFileInSections(serial, app.FullName);
                if (status != CdrvLibNet.CommStatus.NoError)
                {
                    message = message + Constants.Localizer.Strings.GetString("ErrorSending1stFile");
                    Connection.error = TransferState.ErrorSending1stFile;
                    backgroundSerial.ReportProgress(TransferState.SerialError);
                    return;
                }
            }
            else
            {
                serial.PutString("fus\n");
                Thread.Sleep(Constant.OneSecond);
                buffer = serial.GetString();
                if (buffer == Constants.Reply.True)
                {
                    backgroundSerial.ReportProgress(TransferState.SendFirstFile);
                    status = SerialSendFile(serial, os.FullName);

                    if (status != CdrvLibNet.CommStatus.NoError)
                    {
                        message = message + Constants.Localizer.Strings.GetString("ErrorSending1stFile");
                        Connection.error = TransferState.ErrorSending1stFile;
                        backgroundSerial.ReportProgress(TransferState.SerialError);
                        return;
                    }
                }
                else
                {
                    message = message + Constants.Localizer.Strings.GetString("DidNotGetTrueResponse");
                    Connection.error = TransferState.DidNotGetTrueResponse;
                    backgroundSerial.ReportProgress(TransferState.SerialError);
                    return;
                }
            }
            if (Connection.tester.handset == Lantek.HandsetType.Display)                // Upload file if we have the display handset attached
            {
                backgroundSerial.ReportProgress(TransferState.TesterRebooting);
                int attempts = 0;
                while (attempts < Constant.SecondsWaitingForReboot)
                {
                    buffer = serial.GetString();
                    if (buffer.Contains(Constants.Reply.Upload))
                        break;
                    else
                        buffer = string.Empty;
                    Thread.Sleep(Constant.OneSecond);
                    attempts++;
                }
                // attempts reaches 60 only when none of the reads contained upload.
                if (Constant.SecondsWaitingForReboot == attempts)
                {
                    message = message + Constants.Localizer.Strings.GetString("DidNotGetUploadResponse");
                    Connection.error = TransferState.DidNotGetUploadResponse;
                    backgroundSerial.ReportProgress(TransferState.SerialError);
                    return;
                }
                backgroundSerial.ReportProgress(TransferState.SendSecondFile);
                status = SerialSendFile(serial, upgradeFolder + "app.img");
                if (status != CdrvLibNet.CommStatus.NoError)
                {
                    message = message + Constants.Localizer.Strings.GetString("ErrorSending2ndFile");
                    Connection.error = TransferState.ErrorSending2ndFile;
                    backgroundSerial.ReportProgress(TransferState.SerialError);
                    return;
                }
            }
            // Waits for a reply of at least 5 characters that is not a "not in gzip" message, for
            // up to 60 reads. Only such a reply marks success; without one the upgrade fails.
            buffer = string.Empty; 
            int reads = 0;
            // reads++ counts before the comparison, so at most 60 reads are made. There is no
            // sleep, so each read waits only as long as GetString's timeout.
            while (buffer == string.Empty && reads++ < Constant.SecondsWaitingForReboot)
            {
                buffer = serial.GetString();
                if (buffer.Length < Constant.FiveCharacters)
                    buffer = string.Empty;
                else if (buffer.Contains(Constants.Reply.NotInGzip))
                    buffer = string.Empty;
            }
            if (buffer == string.Empty)
            {
                Connection.error = TransferState.SerialError;
                backgroundSerial.ReportProgress(TransferState.SerialError);
                return;
            }
            // Only a reply that passed the length and "not in gzip" filters gets here. It clears
            // the SerialError that TransferTask set.
            Connection.error = TransferState.NoError;
            backgroundSerial.ReportProgress(TransferState.SuccessfulUpgrade);
        }            // Lantek PRO
        /// <summary>
        /// Runs the library's Start, Continue and End calls with 1K Xmodem. Continue is called
        /// again and again while it returns Busy. End is called whatever the outcome, and the
        /// status that ended the loop is returned.
        /// </summary>
        private CdrvLibNet.CommStatus SerialSendFile(CdrvLibNet serial, string filename)
        {
            CdrvLibNet.FileXferInfo info = new CdrvLibNet.FileXferInfo();
            CdrvLibNet.CommStatus comm = serial.FileXfer(CdrvLibNet.FileXferCmd.Start, CdrvLibNet.FileXferDir.Tx, CdrvLibNet.FileXferProt.Xmodem1k, filename, out info);

            int previous = 0;
            Thread.Sleep(Constant.HalfSecond);
            while ((comm = serial.FileXfer(CdrvLibNet.FileXferCmd.Continue, CdrvLibNet.FileXferDir.Tx, CdrvLibNet.FileXferProt.Xmodem1k, filename, out info)) == CdrvLibNet.CommStatus.Busy)
            {
                // previous moves only when a report is made. Reports therefore fall about every
                // 64K, for example after 65537 bytes and then after 131074 bytes.
                if (info.NumberOfBytes - previous > Constant.SixtyFourK)
                {
                    previous = info.NumberOfBytes;
                    backgroundSerial.ReportProgress(TransferState.FileTransfering);
                }
            }
            if (comm != CdrvLibNet.CommStatus.NoError)
                backgroundSerial.ReportProgress(TransferState.SerialError);
            serial.FileXfer(CdrvLibNet.FileXferCmd.End, CdrvLibNet.FileXferDir.Tx, CdrvLibNet.FileXferProt.Xmodem1k, filename, out info);
            return comm;
        }
        /// <summary>
        /// Copies the file in 262144-byte pieces to update.img in the current directory and sends
        /// each piece with SerialSendFile. The first short read, even zero bytes, goes to done.img,
        /// is sent and ends the loop. For example, a 524288-byte file needs two update.img sends
        /// and then one empty done.img send.
        /// </summary>
        private CdrvLibNet.CommStatus SerialSendFileInSections(CdrvLibNet serial, string filename)
        {
            CdrvLibNet.CommStatus comm = CdrvLibNet.CommStatus.NoError;

            FileStream sourceFile = new FileStream(filename, FileMode.Open);
            BinaryReader fileReader = new BinaryReader(sourceFile);
            byte[] buffer = new byte[Constant.TwoFiftySixK];
            bool finished = false;
            int bytesRead;

            while (!finished)
            {
                bytesRead = fileReader.Read(buffer, 0, Constant.TwoFiftySixK);
                if (bytesRead == Constant.TwoFiftySixK)
                {
                    // Every full piece reuses update.img. FileMode.Create empties the previous
                    // piece before the new one is written.
                    FileStream writeFile = new FileStream("update.img", FileMode.Create);
                    BinaryWriter writer = new BinaryWriter(writeFile);
                    writer.Write(buffer, 0, Constant.TwoFiftySixK);
                    writeFile.Flush();
                    writer.Flush();
                    writeFile.Close();
                    writer.Close();
                    comm = SerialSendFile(serial, Directory.GetCurrentDirectory() + "\\update.img");
                    // A failed piece stops the loop, so the rest of the file is not sent.
                    if (comm != CdrvLibNet.CommStatus.NoError)
                        finished = true;
                }
                else
                {
                    FileStream writeFile = new FileStream("done.img", FileMode.Create);
                    BinaryWriter writer = new BinaryWriter(writeFile);
                    writer.Write(buffer, 0, bytesRead);
                    writer.Flush();
                    writeFile.Flush();
                    writeFile.Close();
                    writer.Close();
                    comm = SerialSendFile(serial, Directory.GetCurrentDirectory() + "\\done.img");
                    finished = true;
                    FileInfo DeleteFile = new FileInfo("done.img");
                    DeleteFile.Delete();
                }
            }
            if (comm != CdrvLibNet.CommStatus.NoError)
                backgroundSerial.ReportProgress(TransferState.SerialError);

            fileReader.Close();
            sourceFile.Close();
            // update.img is deleted after both the success and the failure path.
            FileInfo update = new FileInfo("update.img");
            update.Delete();
            return comm;
        }         
        /// <summary>
        /// BackgroundWorker raises this through the synchronization context of the thread that
        /// called RunWorkerAsync. It stores the code as it is.
        /// </summary>
        private void SerialProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progress = e.ProgressPercentage;
        }
        /// <summary>
        /// Replaces the last reported step with 99 or 100, based only on Error. For example, the
        /// LantekII path in SerialUpgradeVersion3 clears Error at its start, so it ends at 100
        /// unless no file was found or the send failed.
        /// </summary>
        private void SerialUpgradeCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (Error != TransferState.NoError)
                progress = TransferState.SerialError;
            else
                progress = TransferState.SuccessfulUpgrade;
        }
        #endregion
        #endregion
    }
}
