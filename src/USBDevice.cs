/*
 * Upgrades a tester that appears to Windows as a drive. Connect finds the drive and requires a
 * version.txt at its root. Transfer asks the user to confirm and then starts a BackgroundWorker.
 * The worker copies the upgrade images onto the drive, deletes version.txt, dismounts the drive
 * and waits. The worker records failures in LT.error and reports TransferState codes, which
 * USBProgressChanged stores in progress and USBUpgradeCompleted finalizes. Transfer returns once
 * the worker starts, so callers read Progress, Error, TransferInProgress and Message afterwards.
 */
namespace FieldUpgrade
{
	using System;
	using System.Windows.Forms;
	using System.Runtime.InteropServices;
	using System.IO;
	using System.Threading;
    using System.ComponentModel;

	using Constants;

	/// <summary>
	/// USB Header file for Controlling Lantek Tester on USB
	/// </summary>

	public class USBDevice : IDevice
	{
        /// <summary>
        /// Holds the last TransferState code passed to ReportProgress or set on completion, not a
        /// 0–100 percentage; the Progress property exposes this code as is.
        /// </summary>
        private System.Int32 progress;
        /// <summary>
        /// Set by TransferTask on the worker thread while USBUpgrade runs, and read back through
        /// TransferInProgress.
        /// </summary>
        private System.Boolean InProgress;
        private BackgroundWorker backgroundUSB;
        /// <summary>
        /// USBConnection is a struct, so its members are changed in place through this field;
        /// editing a local copy of LT would leave this state unchanged.
        /// </summary>
        private USBConnection LT;
        private LantekType type = LantekType.LantekI;
        /// <summary>
        /// Transfer fills this with the confirmation text, then the worker gets it by ref, clears
        /// it and leaves any file-error text here for Message.
        /// </summary>
        private String message = String.Empty;
        /// <summary>
        /// Default Constructor for USBDevice
        /// </summary>
        /// <param name="paths">Structure containing potential pathnames</param>
        /// <param name="Versions">Structure containing version numbers</param>

        public USBDevice(Paths paths, Version Versions)
		{
            InProgress = false;
            this.progress = 0;
            LT.connected = false;
			LT = new USBConnection();
			LT.Pathnames = paths;
			LT.versions = Versions;
			LT.Disk = new DiskDrive();
            type = LantekType.LantekI;
            // Wired once here: each RunWorkerAsync runs TransferTask on a pool thread, and
            // ProgressChanged and RunWorkerCompleted are raised through the synchronization
            // context captured at start, the UI thread in a Windows Forms app.
            backgroundUSB = new BackgroundWorker();
            backgroundUSB.WorkerReportsProgress = true;
            backgroundUSB.RunWorkerCompleted += new RunWorkerCompletedEventHandler(USBUpgradeCompleted);
            backgroundUSB.ProgressChanged += new ProgressChangedEventHandler(USBProgressChanged); 
            backgroundUSB.DoWork += new DoWorkEventHandler(TransferTask);

        }

        /// <summary>
        /// Connect field unit to system
        /// </summary>
        /// <param name="messages">Out argument holding any connection message</param>
        /// <returns>Success status of connection</returns>

        public Boolean Connect(ref String messages)
		{
			messages = String.Empty;
			// Find refreshes Disk.Found and Disk.Drive; the drive counts as connected only if
			// version.txt exists at Disk.Drive, otherwise a prompt is shown and false is returned.
			LT.Disk.Find();
			if (LT.Disk.Found)
			{
				messages += Constants.Localizer.Strings.GetString("DriveFoundAt") + LT.Disk.Drive +  LT.Disk.Volume + '\n';
				FileInfo info = new FileInfo(LT.Disk.Drive + "version.txt");
				if ( ! info.Exists )
				{
					// Assigns rather than appends, so the drive-found text gathered above is
					// discarded on this path.
					messages = Constants.Localizer.Strings.GetString("PressShiftAndEscape");
					System.Windows.Forms.MessageBox.Show(messages,Constants.Localizer.Strings.GetString("ConnectionStatus"));
					LT.connected = false;
					return false;
				}
					LT.connected = true;
					LT.Pathnames.LantekDrive = LT.Disk.Drive;
					// The tester version is read from the same file and later shown in Transfer's
					// confirmation text.
					LT.versions.TesterVersion = LT.versions.ReadVersionFile(LT.Disk.Drive + "version.txt");
					return true;
			}
			messages = Constants.Localizer.Strings.GetString("PressShiftAndEscape");
			System.Windows.Forms.MessageBox.Show(messages,Constants.Localizer.Strings.GetString("ConnectionStatus"));
			return false;
        }

        /// <summary>
        /// Close connection to field unit
        /// </summary>
        /// <param name="reboot">Restart field unit after connection closes</param>

        public void Close(Boolean reboot)
		{
        }

        /// <summary>
        /// Transfer software to field unit
        /// </summary>
        /// <param name="direction">Software transfer direction</param>
        /// <param name="messages">Out argument holding any transfer message</param>
        /// <returns>Success status of transfer</returns>

        public Boolean Transfer(TransferDirectionT direction, ref String messages)
		{
			// Find runs again so Drive and the version file reflect the drive as it is now rather
			// than as it was at Connect.
			LT.Disk.Find();
			if (LT.Disk.Found)
			{
				FileInfo info = new FileInfo(LT.Disk.Drive + "version.txt");
				if ( ! info.Exists )
				{
					messages = Constants.Localizer.Strings.GetString("PressShiftAndEscape");
					System.Windows.Forms.MessageBox.Show(messages,Constants.Localizer.Strings.GetString("ConnectionStatus"));
					return false;
				}
                LT.versions.TesterVersion = LT.versions.ReadVersionFile(LT.Disk.Drive + "version.txt");
                String TypeDesc = (Type == LantekType.LantekI ) ? Constants.Localizer.Strings.GetString("LANTEK") : Constants.Localizer.Strings.GetString("LANTEKII");
                message = Constants.Localizer.Strings.GetString("Upgrade") + ' ' + Constants.Localizer.Strings.GetString("From")
					+ ' ' + LT.versions.TesterVersion + ' ' + Constants.Localizer.Strings.GetString("To")
					+ ' ' + LT.versions.UpgradeVersion + '?';
				// Three dialogs gate the upgrade: No here, or Yes on either of the two cancel
				// prompts below, returns false without starting the worker.
				DialogResult result = System.Windows.Forms.MessageBox.Show(message,Constants.Localizer.Strings.GetString("Upgrade") + ' ' + TypeDesc, MessageBoxButtons.YesNo);
				if ( result == DialogResult.No)
				{
					return false;
				}
				result = System.Windows.Forms.MessageBox.Show(Constants.Localizer.Strings.GetString("USBCancelUpgrade"), Constants.Localizer.Strings.GetString("CancelUpgradeTitle"), MessageBoxButtons.YesNo);
				if( result == DialogResult.Yes)
				{
					return false;
				}
				result = System.Windows.Forms.MessageBox.Show(Constants.Localizer.Strings.GetString("CancelUpgrade"), Constants.Localizer.Strings.GetString("CancelUpgradeTitle"), MessageBoxButtons.YesNo);
				if( result == DialogResult.Yes)
				{
					return false;
				}
				messages = Constants.Localizer.Strings.GetString("DriveFoundAt")
					+ LT.Disk.Drive +  LT.Disk.Volume + '\n';
				// Starts TransferTask and returns true at once, so the outcome is only known later
				// from Error and Progress; this throws InvalidOperationException if the previous
				// run is still busy.
				backgroundUSB.RunWorkerAsync();
				
				return true;
			}
			messages = Constants.Localizer.Strings.GetString("PressShiftAndEscape");
			return false;
        }


        /// <value>
        /// Status - whether connection exists
        /// </value>

        public Boolean IsConnected
        {
            get { return LT.connected; }
            set { LT.connected = value; }
        }

        /// <value>
        /// The Type of LT - I or II, differeing versions of LT that require different software pathname
        /// </value>
        public LantekType Type { get {return type;} set {type = value;} }
        /// <value>
        /// Name of connection
        /// </value>
        public String Name { get {return LT.Disk.Drive+LT.Disk.Volume;} set {} }
        /// <value>
        /// Indication of an upgrade in progress
        /// </value>
        public Boolean TransferInProgress { get { return InProgress; } set { InProgress = value; } }
        /// <value>
        /// Percent complete of the connection
        /// </value>
        public System.Int32 Progress { get { return progress; } set { progress = value; } }
        /// <value>
        /// An indication of status of the connection
        /// </value>
        public String Message { get { return ( message + '\n' ); } set { message = value; } }

        /// <value>
        /// The field unit's error status
        /// </value>
        public System.Int32 Error { get { return LT.error; } set { LT.error = value;}}
		/// <summary>
		/// Connection state held by value in LT: the connected flag, the last TransferState error
		/// code, the path set, the detected drive and the version pair.
		/// </summary>
		internal struct USBConnection
		{
			public Boolean connected;
			public System.Int32 error;
			public Paths Pathnames;
			public DiskDrive Disk;
			public Version versions;
		}

        /// <summary>
        /// DoWork handler on the worker thread; it resets the error to NoError before each run so
        /// USBUpgradeCompleted can tell whether this run failed.
        /// </summary>
        private void TransferTask(object sender, DoWorkEventArgs e)
        {
            InProgress = true;
            LT.error = TransferState.NoError;
            USBUpgrade(LT.Disk.Drive, ref message);
            InProgress = false;
        }

        /// <summary>
        /// Single-file variant that copies filename to the drive under its own name, then deletes
        /// version.txt, dismounts and waits on the same progress schedule as USBUpgrade, with no
        /// catch around the copy.
        /// </summary>
        private void USBUpgradeVersion3(String USBDrive, ref String message,String filename)
        {

            // Occurs for Version 3 software - no protections needed on machine - just ZIP files and reboot

            FileInfo   tofile;
            FileInfo upgrade = new FileInfo(filename);
            if (upgrade.Exists)
            {
                Thread.Sleep(Constant.HalfSecond);
                backgroundUSB.ReportProgress(TransferState.StartUSBUpgrade);
                Thread.Sleep(Constant.OneSecond);
                backgroundUSB.ReportProgress(TransferState.CopyFirstFile);
                upgrade.CopyTo(USBDrive + upgrade.Name);
                Thread.Sleep(Constant.OneSecond);
                backgroundUSB.ReportProgress(TransferState.FirstFileDone);
                tofile = new FileInfo(LT.Disk.Drive + "version.txt");
                tofile.Delete();
                LT.Disk.Dismount(LT.Disk.Drive); //Dismount the CDROM DRIVE FROM WINDOWS VIEW
                for (int i = 1; i <= Constant.WaitForUSBFileTransfer; i++)
                {
                    Thread.Sleep(Constant.OneSecond);
                    if (i % Constant.ProgressUpdateInterval == 0)
                        backgroundUSB.ReportProgress(TransferState.FilesOverwritten + (i / Constant.ProgressUpdateInterval));

                }
            }
        }

		/// <summary>
		/// Copies app.img and sharkos.img in two stages: each goes to a .tmp name first, and only
		/// after both copies succeed are the .tmp files copied over the live .img files and
		/// deleted, so a failed transfer leaves the existing images untouched.
		/// </summary>
		private void USBUpgrade(String USBDrive, ref String message)
		{
			this.progress = 0;
            message = String.Empty;
			FileInfo upgrade = new FileInfo(LT.Pathnames.UpgradeDirectory + "app.img");
			FileInfo shark   = new FileInfo(LT.Pathnames.UpgradeDirectory + "sharkos.img");
			// Both images must be present; otherwise nothing is copied and the upgrade fails with
			// code 61.
			if (! upgrade.Exists || ! shark.Exists)
			{
				// Shown from the worker thread, so the run blocks here until the box is dismissed.
				System.Windows.Forms.MessageBox.Show(Constants.Localizer.Strings.GetString("CantFind")
					+ Constants.Localizer.Strings.GetString("UpgradeFiles")
					+ Constants.Localizer.Strings.GetString("InUpgradeDirectory"));
				LT.error = TransferState.UpgradeFilesNotFound;
				backgroundUSB.ReportProgress(TransferState.UpgradeFilesNotFound);
				return;
			}
			// File copies keep the read-only attribute, and deleting the .tmp copies at the end
			// throws on a read-only file, so the attribute is cleared on the sources first.
			if ( upgrade.IsReadOnly ) upgrade.IsReadOnly = false;
			if ( shark.IsReadOnly )	shark.IsReadOnly = false;
            Thread.Sleep(Constant.OneSecond);
            backgroundUSB.ReportProgress(TransferState.StartUSBUpgrade);
            Thread.Sleep(Constant.OneSecond);
            backgroundUSB.ReportProgress(TransferState.CopyFirstFile);
            try
            {
                // Leftover .tmp files from an interrupted run are removed because CopyTo without
                // overwrite throws IOException when the target exists.
                FileInfo upgradedelete = new FileInfo(USBDrive + "\\app.tmp");
                if (upgradedelete.Exists)
                {
                    upgradedelete.Delete();
                }
                FileInfo sharkdelete = new FileInfo(USBDrive + "\\sharkos.tmp");
                if (sharkdelete.Exists)
                {
                    sharkdelete.Delete();
                }
                Thread.Sleep(Constant.OneSecond);
                upgrade.CopyTo(USBDrive + "\\app.tmp");
                Thread.Sleep(Constant.OneSecond);
                backgroundUSB.ReportProgress(TransferState.FirstFileDone);
                Thread.Sleep(Constant.OneSecond);
                backgroundUSB.ReportProgress(TransferState.CopySecondFile);
                shark.CopyTo(USBDrive + "\\sharkos.tmp");
                backgroundUSB.ReportProgress(TransferState.ValidatingFiles);
                FileInfo appupgrade = new FileInfo(USBDrive + "\\app.tmp");
                FileInfo sharkupgrade = new FileInfo(USBDrive + "\\sharkos.tmp");
                // Overwrite is allowed here so the images already on the drive are replaced.
                appupgrade.CopyTo(USBDrive + "\\app.img", true);
                sharkupgrade.CopyTo(USBDrive + "\\sharkos.img", true);
                appupgrade.Delete();
                sharkupgrade.Delete();
                backgroundUSB.ReportProgress(TransferState.FilesOverwritten);
            }
            catch
            {
                // Any exception in the copy sequence ends the run here with FatalFileIOError in
                // Error, the text in message and USBError as progress; version.txt stays and the
                // drive stays mounted.
                message = Constants.Localizer.Strings.GetString("FatalFileIOError");
                LT.error = TransferState.FatalFileIOError;
                backgroundUSB.ReportProgress(TransferState.USBError);
                return;
            }
			
			// Deleting version.txt and dismounting happen only after both images are in place on
			// the drive.
			FileInfo file = new FileInfo(LT.Disk.Drive + "version.txt");
			file.Delete();
			LT.Disk.Dismount(LT.Disk.Drive); //Dismount the CDROM DRIVE FROM WINDOWS VIEW
		    // Sleeps one second per step for WaitForUSBFileTransfer seconds, reporting one step
		    // past FilesOverwritten each ProgressUpdateInterval seconds; with an interval of 5, i
		    // = 5 reports FilesOverwritten + 1 and i = 10 reports FilesOverwritten + 2.
		    for (int i = 1; i <= Constant.WaitForUSBFileTransfer; i++)
		    {
                Thread.Sleep(Constant.OneSecond); 
                if( i % Constant.ProgressUpdateInterval == 0)
				    backgroundUSB.ReportProgress(TransferState.FilesOverwritten + (i / Constant.ProgressUpdateInterval));
	
		    }
        }
        private void USBProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Stores the raw TransferState code passed to ReportProgress; it runs on the thread
            // that started the worker.
            this.progress = e.ProgressPercentage;
        }

        /// <summary>
        /// Only an upgrade that ended without an error reports 100. A failed one keeps its error
        /// code, and an exception that escaped the worker ends as a file error (89).
        /// </summary>
        private void USBUpgradeCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
            // An exception from TransferTask overrides whatever the worker left; otherwise a
            // non-zero LT.error, such as after missing images or a caught copy failure, leaves
            // progress at its last reported value.
            if (e.Error != null)
            {
                LT.error = TransferState.FatalFileIOError;
                this.progress = TransferState.USBError;
            }
            else if (LT.error == TransferState.NoError)
                this.progress = TransferState.SuccessfulUpgrade;
        }

    }
}
