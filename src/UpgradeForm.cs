/*
 * Runs and tracks an upgrade transfer to a tester, picking a USB or serial connection by the
 * tester type in the shared Versions object. The constructor connects once and writes the from/to
 * versions into a caller-owned label. StartUpgrade reconnects if needed, starts a download
 * transfer and starts timer1, whose tick handler (attached in UpgradeForm_Load) polls
 * LantekConnection.Progress and passes the code to the USB or the serial handler. Those handlers
 * keep progressvalue, the last code handled, so a repeated code is not acted on twice. On success
 * or error they stop the timer, reset Versions, close the connection and close the form, whose
 * Closing handler drops the connection and timer.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Resources;
using System.Threading;
using System.Windows.Forms;

using FieldUpgrade.Constants;

namespace FieldUpgrade
{
    public partial class UpgradeForm : Form
    {
        ///<summary>
        /// Counter for updating the progress bar
        /// </summary>
        private int updateprogress;

        /// <summary>
        /// Last progress value that was changed in the callback function
        /// </summary>
        private int progressvalue = 0;

        /// <summary>
        /// Bol specifying whether or not we are connected to the tester
        /// </summary>
        public bool connected = false;

        /// <summary>
        /// Filled by reference by Connect and Transfer, and cleared before a transfer so that any
        /// text left after Transfer comes from that call alone.
        /// </summary>
        private string messages = string.Empty;

        /// <summary>
        /// Handle to the Tester Device the form is registered with
        /// </summary>
        private IDevice LantekConnection = null;

        /// <summary>
        /// Supplies UpgradeDirectory, used both by the device classes it is handed to and by
        /// Versions.CheckVersion.
        /// </summary>
        private Paths Pathnames = null;

        /// <summary>
        /// The caller's object, shared by reference; a failed first connect replaces it and writes
        /// the replacement back through the ref parameter, so the caller sees it too.
        /// </summary>
        private Version Versions = null;

        /// <summary>
        /// Owned by the caller; this form only writes the version text into it.
        /// </summary>
        private Label upgradelabel;

        public UpgradeForm(Point p, Label label, ref Version version)
        {
            this.Location = p;
            this.upgradelabel = label;
            this.Versions = version;            
            this.ShowInTaskbar = false;

            InitializeComponent();
            // Attached by hand because the designer code wires only Load.
            this.Closing += new CancelEventHandler(this.UpgradeForm_Closing);

            this.Pathnames = new Paths();

            // Only LantekI and LantekII create a connection; any other type leaves
            // LantekConnection null, so nothing connects here and StartUpgrade later closes the
            // form and returns false.
            switch (this.Versions.TesterType)
            {
                case LantekType.LantekI:
                    LantekConnection = new USBDevice(Pathnames, Versions);
                    break;

                case LantekType.LantekII:
                    LantekConnection = new SerialDevice(Pathnames, Versions);
                    break;
            }

            if (LantekConnection != null)
            {
                // The return value of Connect is not used; IsConnected is read afterwards instead.
                LantekConnection.Connect(ref this.messages);
                this.connected = LantekConnection.IsConnected;
                if (!this.connected)
                    this.Versions = version = new Version(LantekType.Unknown, Pathnames.UpgradeDirectory);
            }

            // Set after InitializeComponent, so the resource text replaces the designer's "
            // Progress " title.
            this.groupBoxProgress.Text = FieldUpgrade.Constants.Localizer.Strings.GetString("Progress");
            // Runs after the possible reset above, so an unconnected tester is drawn with the
            // Unknown version data.
            this.UpgradeLabelUpdate();
        }

        /// <summary>
        /// Sets up timers and whatever else is needed upon loading
        /// </summary>
        /// <param name="sender">Calling object</param>
        /// <param name="e">Event arguments</param>
        private void UpgradeForm_Load(object sender, EventArgs e)
        {
            // The timer is only configured here; nothing polls until StartUpgrade calls Start.
            this.timer1.Interval = Constant.ProgressTaskInterval;
            this.timer1.Tick += new EventHandler(this.ProgressTimerTick);
        }

        /// <summary>
        /// Closing closes a connection that is still open, then drops the timer and the
        /// connection, so the closed form is not shown again: the next upgrade makes a new one.
        /// LantekConnection being null afterwards is what stops further polling.
        /// </summary>
        private void UpgradeForm_Closing(object sender, CancelEventArgs e) 
        {
            if (this.LantekConnection != null && this.LantekConnection.IsConnected)
                this.LantekConnection.Close(false);
            this.timer1 = null;
            this.LantekConnection = null;
            this.connected = false;

            // Forces a collection, processes queued window messages, then blocks the UI thread for
            // Constant.QtrSecond before closing goes on.
            GC.Collect();
            Application.DoEvents();
            Thread.Sleep(Constant.QtrSecond);
        }

        /// <summary>
        /// Displays any messages on the progress group box
        /// </summary>
        /// <param name="messages"></param>
        private void DisplayMessages(string messages)
        {
        }

        /// <summary>
        /// Lets the caller move the form after construction; the designer sets StartPosition to
        /// Manual, so Location is honoured.
        /// </summary>
        public void UpdateLocation(Point p)
        {
            this.Location = p;
        }

        /// <summary>
        /// Re-reads versions from the upgrade directory, then pads both captions so the version
        /// values line up under each other.
        /// </summary>
        private void UpgradeLabelUpdate()
        {
            this.Versions.CheckVersion(Pathnames.UpgradeDirectory);

            string from = FieldUpgrade.Constants.Localizer.Strings.GetString("From");
            string to = FieldUpgrade.Constants.Localizer.Strings.GetString("To");
            int fromLength = from.Length;
            int toLength = to.Length;
            // Each caption is first padded to at least 8 characters; a longer one is left as is.
            for (int i = fromLength; i < 8; i++)
                from += ' ';
            for (int i = toLength; i < 8; i++)
                to += ' ';
            // The shorter caption then gets extra spaces equal to the difference of the original
            // lengths; for "From" (4) and "To" (2) both become 8 characters, then "To" gains 2
            // more and ends at 10, while equal lengths add nothing.
            if (fromLength > toLength)
            {
                for (int i = 0; i < fromLength - toLength; i++)
                    to += ' ';
            }
            else 
            {
                for (int i = 0; i < toLength - fromLength; i++)
                    from += ' ';
            }
            // Three lines: the heading, then the from caption with the tester's version, then the
            // to caption with the upgrade version.
            this.upgradelabel.Text = FieldUpgrade.Constants.Localizer.Strings.GetString("LANTEKUpgrade") + '\n' + from + this.Versions.TesterVersion + '\n' + to + this.Versions.UpgradeVersion;
        }

        /// <summary>
        /// Returns true only when a transfer has started and polling is running; every other path
        /// returns false, some after closing the form.
        /// </summary>
        public bool StartUpgrade()
        {
            this.progressBar1.Value = 0;
            // Clearing progressvalue keeps the first code of this transfer from being skipped as a
            // repeat of the last one.
            this.progressvalue = 0;
            
            this.DisplayMessages(FieldUpgrade.Constants.Localizer.Strings.GetString("CheckingConnection"));

            // Reconnects only when the tester is not already connected; with no connection for the
            // tester type there is nothing to connect.
            if (!((LantekConnection != null) && (this.LantekConnection.IsConnected)))
            {
                // A null connection or a failed connect closes the form, which runs the Closing
                // handler and clears the connection and timer.
                if (LantekConnection == null || !LantekConnection.Connect(ref messages))
                {
                    this.DisplayMessages(this.messages + '\n');
                    this.Close();
                    return false;
                }
                else
                    this.connected = true;
            }
            this.messages = string.Empty;
            // Versions are re-read after a reconnect so the label reflects the tester now
            // attached.
            this.UpgradeLabelUpdate();
            // Only the start of the transfer is reported here; all later progress arrives through
            // Progress, read on each timer tick.
            bool transferStarted = LantekConnection.Transfer(TransferDirectionT.Download, ref messages);
            this.DisplayMessages(this.messages);

            if (transferStarted)
            {
                this.timer1.Start();
                return true;
            }
            else
            {
                // The modal box is shown only when Transfer left text behind.
                if (this.messages != string.Empty)
                {
                    System.Windows.Forms.MessageBox.Show(this.messages, FieldUpgrade.Constants.Localizer.Strings.GetString("UpgradeCancelled"));
                    this.DisplayMessages('\n' + FieldUpgrade.Constants.Localizer.Strings.GetString("UpgradeCancelled"));
                }
                else
                    this.DisplayMessages(FieldUpgrade.Constants.Localizer.Strings.GetString("UpgradeCancelled"));
                // The flag is cleared even when the port turns out to be already closed.
                connected = false;
                // After a failed start a port still open is closed, the tester is treated as
                // unknown, versions are reset and the label is redrawn.
                if (this.LantekConnection.IsConnected)
                    this.LantekConnection.Close(false);
                this.LantekConnection.Type = LantekType.Unknown;
                Versions.Initialize();
                this.UpgradeLabelUpdate();
            }
            
            return false;
        }

        /// <summary>
        /// Basically a stop watch. Used for error checking
        /// </summary>
        /// <param name="sender">Calling object</param>
        /// <param name="eArgs">Event arguments</param>
        private void ProgressTimerTick(object sender, EventArgs eArgs)
        {
            // Ticks already queued before a Stop are ignored by this check.
            if (this.timer1.Enabled)
            {
                if (LantekConnection == null)
                {
                    this.timer1.Stop();
                    return;
                }
                
                // LantekI goes to the USB handler; every other type, Unknown included, goes to the
                // serial handler.
                if (LantekConnection.Type == LantekType.LantekI)
                    this.USBProgressChanged(LantekConnection.Progress);
                else
                    this.SerialProgressChanged(LantekConnection.Progress);

                // The handlers may have closed the form, and the Closing handler sets
                // LantekConnection to null, so it is checked again here.
                if (LantekConnection != null && LantekConnection.Progress == TransferState.SuccessfulUpgrade)
                    this.timer1.Stop();
            }
        }

        /// <summary>
        /// Shows error messages on the main panel
        /// </summary>
        /// <param name="message">error message to display</param>
        /// <param name="title">title of the dialog box</param>
        [SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase")]
        private void ErrorMessage(string message, string title)
        {
            // An empty message becomes "Error"; an empty title shows the box without a caption,
            // and this form is its owner.
            if (message == string.Empty)
                message = "Error";
            if (title == string.Empty)
                System.Windows.Forms.MessageBox.Show(this, message);
            else
                System.Windows.Forms.MessageBox.Show(this, message, title);
        }

        /// <summary>
        /// Maps six TransferState codes to resource text; any other code returns an empty string,
        /// so callers that append a suffix show only the suffix.
        /// </summary>
        private string ConvertErrorToMessage(int progress)
        {
            string error = "";
            switch (progress)
            {
                case TransferState.UpgradeFilesNotFound:
                    error = FieldUpgrade.Constants.Localizer.Strings.GetString("CantFindUpgradeFile");
                    break;

                case TransferState.ErrorWritingAppTmpFile:
                    error = FieldUpgrade.Constants.Localizer.Strings.GetString("ErrorWritingAppTmpFile");
                    break;

                case TransferState.ErrorWritingOSTmpFile:
                    error = FieldUpgrade.Constants.Localizer.Strings.GetString("ErrorWritingOSTmpFile");
                    break;

                case TransferState.AppDataMismatch:
                    error = FieldUpgrade.Constants.Localizer.Strings.GetString("AppDataMismatch");
                    break;

                case TransferState.OSDataMismatch:
                    error = FieldUpgrade.Constants.Localizer.Strings.GetString("OSDataMismatch");
                    break;

                case TransferState.FatalFileIOError:
                    error = FieldUpgrade.Constants.Localizer.Strings.GetString("FatalFileIOError");
                    break;

                default:
                    break;
            }

            return error;
        }

        /// <summary>
        /// Updates progress bar as progress is done for USB
        /// </summary>
        /// <param name="Progress">USB progress</param>
        private void USBProgressChanged(int Progress)
        {
            // A code equal to the last one handled does nothing, so each stage acts once however
            // many ticks repeat it.
            if (Progress == progressvalue)
                return;
            
            switch (Progress)
            {
                case TransferState.StartUSBUpgrade:
                    // The step size is fixed at the first stage; every later PerformStep in this
                    // method uses it. The half-second sleep blocks the UI thread.
                    progressBar1.Step = Constant.USBProgressStep;
                    progressBar1.PerformStep();
                    Thread.Sleep(Constant.HalfSecond);
                    this.panelFileCopy.Visible = true;
                    break;
                case TransferState.CopyFirstFile:
                    // Each copy and validation stage below advances the bar by one step.
                    progressBar1.PerformStep();
                    this.DisplayMessages(FieldUpgrade.Constants.Localizer.Strings.GetString("Copy") + ' ' + "app.img" + ' ' + FieldUpgrade.Constants.Localizer.Strings.GetString("to") + ' ' + LantekConnection.Name + " ... ");
                    break;
                case TransferState.FirstFileDone:
                    progressBar1.PerformStep();
                    this.panelFileCopy.Visible = false;
                    break;
                case TransferState.CopySecondFile:
                    progressBar1.PerformStep();
                    this.DisplayMessages(FieldUpgrade.Constants.Localizer.Strings.GetString("Copy") + ' '+"sharkos.img" + ' ' + FieldUpgrade.Constants.Localizer.Strings.GetString("to") + ' ' + LantekConnection.Name + " ... ");
                    Thread.Sleep(Constant.HalfSecond);
                    this.panelFileCopy.Visible = true;
                    break;
                case TransferState.ValidatingFiles:
                    progressBar1.PerformStep();
                    this.DisplayMessages(FieldUpgrade.Constants.Localizer.Strings.GetString("Done") + FieldUpgrade.Constants.Localizer.Strings.GetString("Validating") + " .");
                    this.labelMessage.Text = FieldUpgrade.Constants.Localizer.Strings.GetString("ValidatingFiles");
                    this.labelMessage.Visible = true;
                    this.labelMessage.BringToFront();
                    this.panelFileCopy.Visible = false;
                    break;
                case TransferState.UpgradeFilesNotFound:
                case TransferState.ErrorWritingAppTmpFile:
                case TransferState.ErrorWritingOSTmpFile:
                case TransferState.AppDataMismatch:
                case TransferState.OSDataMismatch:
                case TransferState.FatalFileIOError:
                case TransferState.USBError:
                    // The bar is reset and the timer stopped before the dialog opens, and the window
                    // closes after it. Code 89 has no text, so only the reboot text is shown.
                    this.progressBar1.Value = 0;
                    this.timer1.Stop();
                    string error;
                    this.DisplayMessages(this.LantekConnection.Message);
                    error = this.ConvertErrorToMessage(Progress);
                    this.ErrorMessage(error + FieldUpgrade.Constants.Localizer.Strings.GetString("RebootLANTEK"), FieldUpgrade.Constants.Localizer.Strings.GetString("USBUpgrade"));
                    this.panelFileCopy.Visible = false;
                    this.Close();
                    break;
                case TransferState.APPDataMatches:
                case TransferState.OSDataMatches:
                case TransferState.FilesOverwritten:
                // These bare numbers are handled like the named intermediate states above: one
                // step and a dot.
                case 92:
                case 94:
                case 96:
                case 98:
                case 99:
                    this.progressBar1.PerformStep();
                    this.DisplayMessages(".");
                    break;
                case TransferState.SuccessfulUpgrade:
                    // The timer stops first because the modal box below runs its own message loop,
                    // and further ticks would re-enter this method.
                    this.timer1.Stop();

                    this.progressBar1.Value = 100;
                    this.panelFileCopy.Visible = false;
                    this.labelMessage.Visible = false;
                    this.DisplayMessages(FieldUpgrade.Constants.Localizer.Strings.GetString("Done"));
                    // MessageBox.Show is modal, so the reset and close below wait until the user
                    // dismisses it.
                    System.Windows.Forms.MessageBox.Show(FieldUpgrade.Constants.Localizer.Strings.GetString("USBPressEscape"), FieldUpgrade.Constants.Localizer.Strings.GetString("USBUpgradeComplete"));
                    if (this.progressBar1.Value == 0)
                        this.ErrorMessage(FieldUpgrade.Constants.Localizer.Strings.GetString("USBUpgradeFailed"), string.Empty);
                    // Afterwards the bar and counter are cleared, versions reset and the
                    // connection closed without reboot, then the UI thread sleeps 2 seconds before
                    // the form closes.
                    this.progressBar1.Value = 0;
                    this.Versions.Initialize();
                    LantekConnection.Close(false);
                    this.updateprogress = 0;
                    Thread.Sleep(2000);
                    this.Close();
                    break;
                default:
                    break;
            }

            // Recorded after every case, so the same code on the next tick returns at the top.
            progressvalue = Progress;
        }

        /// <summary>
        /// Updates progress bar as progress is done for RS232
        /// </summary>
        /// <param name="Progress">RS232 progress</param>
        private void SerialProgressChanged(int Progress)
        {
            string error = string.Empty;
            // Repaints the form on every tick, before any case runs.
            this.Refresh();

            // Unlike the USB handler, the repeat check sits inside each case, because
            // FileTransfering must act on every tick while it repeats.
            switch (Progress)
            {
                case TransferState.SendFirstFile:
                    if (Progress == progressvalue)
                        return;
                    
                    Thread.Sleep(Constant.HalfSecond);
                    this.panelFileCopy.Visible = true;

                    // The serial step size is set when the first file starts; later steps use it.
                    this.progressBar1.Step = Constant.SerialProgressStep;
                    this.DisplayMessages(FieldUpgrade.Constants.Localizer.Strings.GetString("ZModemFileTransfer") + ' ' + "sharkos.img" + ' ' + FieldUpgrade.Constants.Localizer.Strings.GetString("to") + ' ' + FieldUpgrade.Constants.Localizer.Strings.GetString("LANTEK") + '\n');
                    this.progressBar1.PerformStep();
                    break;

                case TransferState.TesterRebooting:
                    if (Progress == progressvalue)
                        return;
                    this.DisplayMessages(FieldUpgrade.Constants.Localizer.Strings.GetString("TesterRebootingMsg"));
                    this.panelFileCopy.Visible = false;
                    // BaseName must equal "fr", "es" or "pt" exactly to get the smaller bold font;
                    // any other name gets the designer's 21.75 regular size.
                    if (FieldUpgrade.Constants.Localizer.Strings.BaseName.Equals("fr") || FieldUpgrade.Constants.Localizer.Strings.BaseName.Equals("es") || FieldUpgrade.Constants.Localizer.Strings.BaseName.Equals("pt"))
                    {
                        this.labelMessage.Font = new Font("Arial", 17.75f, FontStyle.Bold);
                    }
                    else
                    {
                        this.labelMessage.Font = new Font("Arial", 21.75f, FontStyle.Regular);
                    }
                    this.labelMessage.Text = FieldUpgrade.Constants.Localizer.Strings.GetString("LANTEKRebootingPanel");
                    this.labelMessage.Visible = true;
                    this.labelMessage.BringToFront();
                    break;

                case TransferState.SendSecondFile:
                    if (Progress == progressvalue)
                        return;
                    // Hides the rebooting notice shown by the previous stage.
                    this.labelMessage.Visible = false;
                    Thread.Sleep(Constant.HalfSecond);
                    this.panelFileCopy.Visible = true;
                    this.DisplayMessages(FieldUpgrade.Constants.Localizer.Strings.GetString("ZModemFileTransfer") + " app.img " + FieldUpgrade.Constants.Localizer.Strings.GetString("to") + ' ' + FieldUpgrade.Constants.Localizer.Strings.GetString("LANTEK") + '\n');
                    this.progressBar1.PerformStep();
                    break;

                case TransferState.FileTransfering:
                    // Stops advancing one step short of 100, leaving the last part of the bar for
                    // the success case.
                    if (this.progressBar1.Value >= (100 - this.progressBar1.Step))
                        break;
                    // The postfix increment tests the old value, then a second increment follows a
                    // step; with an interval of 4 the counter is tested at 0, 2, 3, 4, 6, 7, 8, so
                    // a step comes every third tick.
                    if ((this.updateprogress++ % Constant.ProgressUpdateInterval) == 0)
                    {
                        this.updateprogress++;
                        this.progressBar1.PerformStep();
                    }
                    break;

                // Single-file transfer; it sets the step size itself because SendFirstFile is not
                // seen on this path.
                case TransferState.SendOneFile:
                    if (Progress == progressvalue)
                        return;
                    Thread.Sleep(Constant.HalfSecond);
                    this.panelFileCopy.Visible = true;
                    this.progressBar1.Step = Constant.SerialProgressStep;
                    this.DisplayMessages(FieldUpgrade.Constants.Localizer.Strings.GetString("ZModemFileTransfer") + ' ' + FieldUpgrade.Constants.Localizer.Strings.GetString("UpgradeToLANTEKII"));
                    this.progressBar1.PerformStep();
                    break;

                case TransferState.FileTransferOK:
                case TransferState.SuccessfulUpgrade:
                    // Ignored while progressvalue is still 0, that is, before any other code of
                    // this transfer has been recorded.
                    if (this.progressvalue == 0)
                        return;                    
                    
                    this.timer1.Stop();

                    // Closes with the reboot flag set, then reads Error to decide between the
                    // error and the completion path.
                    this.LantekConnection.Close(true);

                    if (this.LantekConnection.Error != TransferState.NoError)
                    {
                        this.progressBar1.Value = 0;
                        
                        this.DisplayMessages(this.LantekConnection.Message);
                        error = this.ConvertErrorToMessage(Progress);
                        this.ErrorMessage(error + FieldUpgrade.Constants.Localizer.Strings.GetString("SerialUpgradeError"), FieldUpgrade.Constants.Localizer.Strings.GetString("SerialUpgrade"));
                    }
                    else
                    {
                        this.progressBar1.Value = 100;
                        this.DisplayMessages(FieldUpgrade.Constants.Localizer.Strings.GetString("UpgradeFinished"));
                        // ErrorMessage with an empty title shows the completion text as a box
                        // without a caption.
                        this.ErrorMessage(FieldUpgrade.Constants.Localizer.Strings.GetString("SerialUpgradeComplete"), string.Empty);
                    }
                    // Both paths then reset versions, close the connection without reboot, clear
                    // the counter and wait 2 seconds before closing the form.
                    this.Versions.Initialize();
                    LantekConnection.Close(false);
                    this.updateprogress = 0;
                    Thread.Sleep(2000);
                    this.Close();
                    break;
                case TransferState.SerialPortError:
                case TransferState.ErrorSending1stFile:
                case TransferState.DidNotGetTrueResponse:
                case TransferState.DidNotGetUploadResponse:
                case TransferState.ErrorSending2ndFile:
                case TransferState.SerialError:
                    // Every serial error stops polling and empties the bar before the dialog; the
                    // suffix text depends on whether the type is LantekII.
                    this.timer1.Stop();
                    this.updateprogress = 0;
                    this.progressBar1.Value = 0;
                    this.panelFileCopy.Visible = false;            
                    this.DisplayMessages(this.LantekConnection.Message);
                    error = this.ConvertErrorToMessage(Progress);
                    if (LantekConnection.Type == LantekType.LantekII)
                    {
                        this.ErrorMessage(error + FieldUpgrade.Constants.Localizer.Strings.GetString("SerialUpgradeErrorII"), FieldUpgrade.Constants.Localizer.Strings.GetString("SerialUpgrade"));
                    }
                    else
                    {
                        this.ErrorMessage(error + FieldUpgrade.Constants.Localizer.Strings.GetString("SerialUpgradeError"), FieldUpgrade.Constants.Localizer.Strings.GetString("SerialUpgrade"));
                    }
                    this.Versions.Initialize();
                    LantekConnection.Close(false);
                    
                    Thread.Sleep(2000);
                    // Closing the form runs the Closing handler, which clears the connection and
                    // timer.
                    this.Close();
                    break;

                case TransferState.NoError:
                    break;

                default:
                    // Any other code advances one step, but only while the bar is below 100 minus
                    // one step.
                    if (this.progressBar1.Value < (100 - this.progressBar1.Step))
                        this.progressBar1.PerformStep();
                    break;
            }

            // Recorded at the end, so the per-case repeat checks compare against the previous
            // tick's code.
            if (Progress != this.progressvalue)
                this.progressvalue = Progress;
        }
    }
}
