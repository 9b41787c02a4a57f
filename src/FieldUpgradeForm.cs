/*
 * Main window of the upgrade tool, built on Windows Forms. Pressing Upgrade detects attached
 * testers, asks the user to confirm a checklist and then which tester type to upgrade, builds a
 * Version for that type and shows an UpgradeForm dialog just below this window. Choosing a
 * language loads a file-based .resources set into Localizer.Strings, retranslates the controls and
 * records the choice in ApplicationStorage, which is saved on every exit path. A timer reads
 * TransferState codes from LantekConnection and routes them to a USB or serial handler, chosen by
 * the cable radio buttons, which update panels, messages and control states. Save As copies the
 * newest .IDL file from the upgrade directory to a removable drive.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Windows.Forms;

using FieldUpgrade.Constants;
using FieldUpgrade.Gadget;


namespace FieldUpgrade
{
    /// <summary>
    /// Holds the tester detection state, the selected connection and the progress bookkeeping that
    /// the event handlers below share.
    /// </summary>
    public class FieldUpgradeForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.GroupBox groupBoxCableType;
        private System.Windows.Forms.RadioButton radioButtonSerial;
        private System.Windows.Forms.RadioButton radioButtonUSB;
        private System.Windows.Forms.GroupBox groupBoxLantekType;
        private System.Windows.Forms.RadioButton radioButtonLantekI;
        private System.Windows.Forms.RadioButton radioButtonLantekII;
        public System.Windows.Forms.Label labelUpgrade;
        private System.Windows.Forms.GroupBox groupBoxTitle;
        private System.Windows.Forms.GroupBox groupBoxMain;
        private System.Windows.Forms.Button buttonUpgrade;
        private System.Windows.Forms.PictureBox pictureBoxLogo;
        private System.Windows.Forms.Panel panelFileCopy;
        private System.Windows.Forms.Label labelMessage;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.PictureBox pictureBoxFileCopy;
        private System.ComponentModel.BackgroundWorker backgroundFileCopy;
        private System.Windows.Forms.ToolStripMenuItem saveAsToolStripMenuItem;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem optionsToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem languageToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem englishToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem françaisToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deutschToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem italianoToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem españolToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem chineseToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem portugueseToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem koreanToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem japaneseToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem1;
        /// <summary>
        /// Result of one detection pass: LT1Found comes from DiskDrive.Find and LT2Found from the
        /// serial-port enumeration in serialUSBGadget.
        /// </summary>
        private class TesterStatus
        {
            public bool LT1Found = false;
            public bool LT2Found = false;
        }
        /// <summary>
        /// Lower-case two-letter prefix of the culture passed to SetLanguage. It also serves as the
        /// resource base name.
        /// </summary>
        private string currentLanguage;
        /// <summary>
        /// The full culture string passed to SetLanguage, for example "fr-FR", or the two-letter
        /// value read back from storage.
        /// </summary>
        private string currentCulture;

        /// <summary>
        /// Last TransferState code the progress handlers acted on. Both the USB and serial handlers
        /// compare against it so that a repeated code is not handled twice, and 0 here means no
        /// state has been seen yet.
        /// </summary>
        private int progressvalue = 0;
        /// <summary>
        /// Reset to 0 when a serial transfer ends, whether it succeeded or failed.
        /// </summary>
        private int updateprogress = 0;

        /// <summary>
        /// One device per cable type. The cable radio buttons copy one of them into
        /// LantekConnection.
        /// </summary>
        IDevice LantekSerial;
        IDevice LantekUSB;
        /// <summary>
        /// The connection in use. Escape handling and the progress timer read it, and both check it
        /// for null first.
        /// </summary>
        IDevice LantekConnection;

        private Utility Util = null;
        private Paths Pathnames = null;
        private Version Versions = null;

        /// <summary>
        /// Created in the Load handler and created again in StartUpgrade whenever its connected
        /// flag is false.
        /// </summary>
        private UpgradeForm upgrade = null;
        private TesterStatus testerStatus;

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;

        /// <summary>
        /// Built in the constructor from the program directory and opened by the help handler.
        /// </summary>
        private string HelpFile = string.Empty;
        private string messages = string.Empty;
        private string portname = string.Empty;

        /// <summary>
        /// Settings keyed by "Language", "Cable" and "Lantek". storage.Save runs on Escape, on Exit
        /// and on form closing.
        /// </summary>
        private ApplicationStorage storage = new ApplicationStorage();

        /// <summary>
        /// InitializeComponent must run before SetLanguage, because SetLanguage sets Checked and
        /// Text on menu items that it creates. Pathnames must exist before Versions, HelpFile and
        /// the file dialog's start folder are set.
        /// </summary>
        public FieldUpgradeForm()
        {
            //
            // Required for Windows Form Designer support
            //

            InitializeComponent();
            testerStatus = new TesterStatus();

            Util = new Utility();

            Pathnames = new Paths();

            Versions = new Version(LantekType.Unknown, Pathnames.UpgradeDirectory);

            // A stored language wins. Otherwise the OS culture name, for example "de-DE", is used.
            // SetLanguage writes its own base name back under this key.
            if(storage["Language"] != null)
            {
                SetLanguage(storage["Language"].ToString());
            }
            else
            {
                SetLanguage(CultureInfo.CurrentCulture.Name);
            }

            Versions = new Version(LantekType.Unknown, Pathnames.UpgradeDirectory);

            // The help page is looked up in the program directory; the help handler checks that it
            // exists before opening it.
            HelpFile = Pathnames.ProgramDirectory + "/FieldUpgrade_Help.htm";

            // Closing clears references and saves the settings before the window goes away.
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FieldUpgradeForm_Closing);

            openFileDialog1.InitialDirectory = Pathnames.UpgradeDirectory;
        }
        /// <summary>
        /// Escape quits only when no transfer is running; saving first keeps the language and cable
        /// choices. During a transfer Escape calls Close(false) on the connection instead. Every
        /// key, Escape included, is still passed on to the base class afterwards.
        /// </summary>
        protected override bool ProcessDialogKey(System.Windows.Forms.Keys keyData)
        {
            if (keyData == Keys.Escape) 
            {
                if(LantekConnection != null) 
                {
                    if(LantekConnection.TransferInProgress == false)
                    {
                        storage.Save();
                        Application.Exit();
                    }
                    else 
                    {
                        LantekConnection.Close(false);
                    }
                }
                else
                {
                    storage.Save();
                    Application.Exit();
                }
            }
            return base.ProcessDialogKey(keyData);
        }
        private void KeyPressed(object sender, KeyPressEventArgs e) 
        {
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // components owns timer1, which InitializeComponent creates with this container, so
            // disposing it also releases the timer.
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FieldUpgradeForm));
            this.groupBoxCableType = new System.Windows.Forms.GroupBox();
            this.radioButtonUSB = new System.Windows.Forms.RadioButton();
            this.radioButtonSerial = new System.Windows.Forms.RadioButton();
            this.groupBoxLantekType = new System.Windows.Forms.GroupBox();
            this.radioButtonLantekI = new System.Windows.Forms.RadioButton();
            this.radioButtonLantekII = new System.Windows.Forms.RadioButton();
            this.labelUpgrade = new System.Windows.Forms.Label();
            this.groupBoxTitle = new System.Windows.Forms.GroupBox();
            this.pictureBoxLogo = new System.Windows.Forms.PictureBox();
            this.panelFileCopy = new System.Windows.Forms.Panel();
            this.pictureBoxFileCopy = new System.Windows.Forms.PictureBox();
            this.groupBoxMain = new System.Windows.Forms.GroupBox();
            this.buttonUpgrade = new System.Windows.Forms.Button();
            this.labelMessage = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.backgroundFileCopy = new System.ComponentModel.BackgroundWorker();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.saveAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.optionsToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.languageToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.englishToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.françaisToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deutschToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.italianoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.españolToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.chineseToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.portugueseToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.koreanToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.japaneseToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.groupBoxCableType.SuspendLayout();
            this.groupBoxLantekType.SuspendLayout();
            this.groupBoxTitle.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLogo)).BeginInit();
            this.panelFileCopy.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxFileCopy)).BeginInit();
            this.groupBoxMain.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxCableType
            // 
            this.groupBoxCableType.Controls.Add(this.radioButtonUSB);
            this.groupBoxCableType.Controls.Add(this.radioButtonSerial);
            resources.ApplyResources(this.groupBoxCableType, "groupBoxCableType");
            this.groupBoxCableType.ForeColor = System.Drawing.Color.Black;
            this.groupBoxCableType.Name = "groupBoxCableType";
            this.groupBoxCableType.TabStop = false;
            // 
            // radioButtonUSB
            // 
            resources.ApplyResources(this.radioButtonUSB, "radioButtonUSB");
            this.radioButtonUSB.Name = "radioButtonUSB";
            this.radioButtonUSB.TabStop = true;
            this.radioButtonUSB.UseVisualStyleBackColor = true;
            this.radioButtonUSB.CheckedChanged += new System.EventHandler(this.radioButtonUSB_CheckedChanged);
            // 
            // radioButtonSerial
            // 
            resources.ApplyResources(this.radioButtonSerial, "radioButtonSerial");
            this.radioButtonSerial.Name = "radioButtonSerial";
            this.radioButtonSerial.TabStop = true;
            this.radioButtonSerial.UseVisualStyleBackColor = true;
            this.radioButtonSerial.CheckedChanged += new System.EventHandler(this.radioButtonSerial_CheckedChanged);
            // 
            // groupBoxLantekType
            // 
            this.groupBoxLantekType.Controls.Add(this.radioButtonLantekI);
            this.groupBoxLantekType.Controls.Add(this.radioButtonLantekII);
            resources.ApplyResources(this.groupBoxLantekType, "groupBoxLantekType");
            this.groupBoxLantekType.ForeColor = System.Drawing.Color.Black;
            this.groupBoxLantekType.Name = "groupBoxLantekType";
            this.groupBoxLantekType.TabStop = false;
            // 
            // radioButtonLantekI
            // 
            resources.ApplyResources(this.radioButtonLantekI, "radioButtonLantekI");
            this.radioButtonLantekI.Name = "radioButtonLantekI";
            this.radioButtonLantekI.TabStop = true;
            this.radioButtonLantekI.UseVisualStyleBackColor = true;
            this.radioButtonLantekI.CheckedChanged += new System.EventHandler(this.radioButtonLantekI_CheckedChanged);
            // 
            // radioButtonLantekII
            // 
            resources.ApplyResources(this.radioButtonLantekII, "radioButtonLantekII");
            this.radioButtonLantekII.Name = "radioButtonLantekII";
            this.radioButtonLantekII.TabStop = true;
            this.radioButtonLantekII.UseVisualStyleBackColor = true;
            this.radioButtonLantekII.CheckedChanged += new System.EventHandler(this.radioButtonLantekII_CheckedChanged);
            // 
            // labelUpgrade
            // 
            resources.ApplyResources(this.labelUpgrade, "labelUpgrade");
            this.labelUpgrade.Name = "labelUpgrade";
            // 
            // groupBoxTitle
            // 
            this.groupBoxTitle.Controls.Add(this.pictureBoxLogo);
            this.groupBoxTitle.Controls.Add(this.labelUpgrade);
            resources.ApplyResources(this.groupBoxTitle, "groupBoxTitle");
            this.groupBoxTitle.MaximumSize = new System.Drawing.Size(0, 76);
            this.groupBoxTitle.MinimumSize = new System.Drawing.Size(290, 76);
            this.groupBoxTitle.Name = "groupBoxTitle";
            this.groupBoxTitle.TabStop = false;
            // 
            // pictureBoxLogo
            // 
            this.pictureBoxLogo.Image = global::LantekUpgrade.Properties.Resources.ideallogo;
            resources.ApplyResources(this.pictureBoxLogo, "pictureBoxLogo");
            this.pictureBoxLogo.Name = "pictureBoxLogo";
            this.pictureBoxLogo.TabStop = false;
            // 
            // panelFileCopy
            // 
            this.panelFileCopy.Controls.Add(this.pictureBoxFileCopy);
            resources.ApplyResources(this.panelFileCopy, "panelFileCopy");
            this.panelFileCopy.Name = "panelFileCopy";
            // 
            // pictureBoxFileCopy
            // 
            resources.ApplyResources(this.pictureBoxFileCopy, "pictureBoxFileCopy");
            this.pictureBoxFileCopy.InitialImage = null;
            this.pictureBoxFileCopy.Name = "pictureBoxFileCopy";
            this.pictureBoxFileCopy.TabStop = false;
            // 
            // groupBoxMain
            // 
            this.groupBoxMain.Controls.Add(this.groupBoxCableType);
            this.groupBoxMain.Controls.Add(this.buttonUpgrade);
            this.groupBoxMain.Controls.Add(this.groupBoxLantekType);
            resources.ApplyResources(this.groupBoxMain, "groupBoxMain");
            this.groupBoxMain.MaximumSize = new System.Drawing.Size(0, 290);
            this.groupBoxMain.MinimumSize = new System.Drawing.Size(290, 20);
            this.groupBoxMain.Name = "groupBoxMain";
            this.groupBoxMain.TabStop = false;
            // 
            // buttonUpgrade
            // 
            this.buttonUpgrade.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(233)))), ((int)(((byte)(233)))), ((int)(((byte)(233)))));
            resources.ApplyResources(this.buttonUpgrade, "buttonUpgrade");
            this.buttonUpgrade.Name = "buttonUpgrade";
            this.buttonUpgrade.UseVisualStyleBackColor = false;
            this.buttonUpgrade.Click += new System.EventHandler(this.UpgradeButton_Click);
            // 
            // labelMessage
            // 
            resources.ApplyResources(this.labelMessage, "labelMessage");
            this.labelMessage.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))));
            this.labelMessage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.labelMessage.ForeColor = System.Drawing.Color.Red;
            this.labelMessage.Name = "labelMessage";
            // 
            // backgroundFileCopy
            // 
            this.backgroundFileCopy.WorkerSupportsCancellation = true;
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.DefaultExt = "img";
            resources.ApplyResources(this.openFileDialog1, "openFileDialog1");
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem1,
            this.optionsToolStripMenuItem1,
            this.helpToolStripMenuItem1});
            resources.ApplyResources(this.menuStrip1, "menuStrip1");
            this.menuStrip1.Name = "menuStrip1";
            // 
            // fileToolStripMenuItem1
            // 
            this.fileToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.saveAsToolStripMenuItem,
            this.exitToolStripMenuItem1});
            this.fileToolStripMenuItem1.Name = "fileToolStripMenuItem1";
            resources.ApplyResources(this.fileToolStripMenuItem1, "fileToolStripMenuItem1");
            // 
            // saveAsToolStripMenuItem
            // 
            this.saveAsToolStripMenuItem.BackColor = System.Drawing.SystemColors.HighlightText;
            this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
            resources.ApplyResources(this.saveAsToolStripMenuItem, "saveAsToolStripMenuItem");
            this.saveAsToolStripMenuItem.Click += new System.EventHandler(this.saveAsToolStripMenuItem_Click);
            // 
            // exitToolStripMenuItem1
            // 
            this.exitToolStripMenuItem1.BackColor = System.Drawing.SystemColors.HighlightText;
            this.exitToolStripMenuItem1.Name = "exitToolStripMenuItem1";
            resources.ApplyResources(this.exitToolStripMenuItem1, "exitToolStripMenuItem1");
            this.exitToolStripMenuItem1.Click += new System.EventHandler(this.exitToolStripMenuItem1_Click);
            // 
            // optionsToolStripMenuItem1
            // 
            this.optionsToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.languageToolStripMenuItem1});
            this.optionsToolStripMenuItem1.Name = "optionsToolStripMenuItem1";
            resources.ApplyResources(this.optionsToolStripMenuItem1, "optionsToolStripMenuItem1");
            // 
            // languageToolStripMenuItem1
            // 
            this.languageToolStripMenuItem1.BackColor = System.Drawing.SystemColors.HighlightText;
            this.languageToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.englishToolStripMenuItem1,
            this.françaisToolStripMenuItem,
            this.deutschToolStripMenuItem,
            this.italianoToolStripMenuItem,
            this.españolToolStripMenuItem,
            this.chineseToolStripMenuItem1,
            this.portugueseToolStripMenuItem1,
            this.koreanToolStripMenuItem1,
            this.japaneseToolStripMenuItem1});
            this.languageToolStripMenuItem1.Name = "languageToolStripMenuItem1";
            resources.ApplyResources(this.languageToolStripMenuItem1, "languageToolStripMenuItem1");
            // 
            // englishToolStripMenuItem1
            // 
            this.englishToolStripMenuItem1.BackColor = System.Drawing.SystemColors.HighlightText;
            this.englishToolStripMenuItem1.Name = "englishToolStripMenuItem1";
            resources.ApplyResources(this.englishToolStripMenuItem1, "englishToolStripMenuItem1");
            this.englishToolStripMenuItem1.Click += new System.EventHandler(this.englishToolStripMenuItem1_Click);
            // 
            // françaisToolStripMenuItem
            // 
            this.françaisToolStripMenuItem.BackColor = System.Drawing.SystemColors.HighlightText;
            this.françaisToolStripMenuItem.Name = "françaisToolStripMenuItem";
            resources.ApplyResources(this.françaisToolStripMenuItem, "françaisToolStripMenuItem");
            this.françaisToolStripMenuItem.Click += new System.EventHandler(this.françaisToolStripMenuItem_Click);
            // 
            // deutschToolStripMenuItem
            // 
            this.deutschToolStripMenuItem.BackColor = System.Drawing.SystemColors.HighlightText;
            this.deutschToolStripMenuItem.Name = "deutschToolStripMenuItem";
            resources.ApplyResources(this.deutschToolStripMenuItem, "deutschToolStripMenuItem");
            this.deutschToolStripMenuItem.Click += new System.EventHandler(this.deutschToolStripMenuItem_Click);
            // 
            // italianoToolStripMenuItem
            // 
            this.italianoToolStripMenuItem.BackColor = System.Drawing.SystemColors.HighlightText;
            this.italianoToolStripMenuItem.Name = "italianoToolStripMenuItem";
            resources.ApplyResources(this.italianoToolStripMenuItem, "italianoToolStripMenuItem");
            this.italianoToolStripMenuItem.Click += new System.EventHandler(this.italianoToolStripMenuItem_Click);
            // 
            // españolToolStripMenuItem
            // 
            this.españolToolStripMenuItem.BackColor = System.Drawing.SystemColors.HighlightText;
            this.españolToolStripMenuItem.Name = "españolToolStripMenuItem";
            resources.ApplyResources(this.españolToolStripMenuItem, "españolToolStripMenuItem");
            this.españolToolStripMenuItem.Click += new System.EventHandler(this.españolToolStripMenuItem_Click);
            // 
            // chineseToolStripMenuItem1
            // 
            this.chineseToolStripMenuItem1.BackColor = System.Drawing.SystemColors.HighlightText;
            this.chineseToolStripMenuItem1.Name = "chineseToolStripMenuItem1";
            resources.ApplyResources(this.chineseToolStripMenuItem1, "chineseToolStripMenuItem1");
            this.chineseToolStripMenuItem1.Click += new System.EventHandler(this.chineseToolStripMenuItem1_Click);
            // 
            // portugueseToolStripMenuItem1
            // 
            this.portugueseToolStripMenuItem1.BackColor = System.Drawing.SystemColors.HighlightText;
            this.portugueseToolStripMenuItem1.Name = "portugueseToolStripMenuItem1";
            resources.ApplyResources(this.portugueseToolStripMenuItem1, "portugueseToolStripMenuItem1");
            this.portugueseToolStripMenuItem1.Click += new System.EventHandler(this.portugueseToolStripMenuItem1_Click);
            // 
            // koreanToolStripMenuItem1
            // 
            this.koreanToolStripMenuItem1.BackColor = System.Drawing.SystemColors.HighlightText;
            this.koreanToolStripMenuItem1.Name = "koreanToolStripMenuItem1";
            resources.ApplyResources(this.koreanToolStripMenuItem1, "koreanToolStripMenuItem1");
            this.koreanToolStripMenuItem1.Click += new System.EventHandler(this.koreanToolStripMenuItem1_Click);
            // 
            // japaneseToolStripMenuItem1
            // 
            this.japaneseToolStripMenuItem1.BackColor = System.Drawing.SystemColors.HighlightText;
            this.japaneseToolStripMenuItem1.Name = "japaneseToolStripMenuItem1";
            resources.ApplyResources(this.japaneseToolStripMenuItem1, "japaneseToolStripMenuItem1");
            this.japaneseToolStripMenuItem1.Click += new System.EventHandler(this.japaneseToolStripMenuItem1_Click);
            // 
            // helpToolStripMenuItem1
            // 
            this.helpToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem1});
            this.helpToolStripMenuItem1.Name = "helpToolStripMenuItem1";
            resources.ApplyResources(this.helpToolStripMenuItem1, "helpToolStripMenuItem1");
            // 
            // aboutToolStripMenuItem1
            // 
            this.aboutToolStripMenuItem1.BackColor = System.Drawing.SystemColors.HighlightText;
            this.aboutToolStripMenuItem1.Name = "aboutToolStripMenuItem1";
            resources.ApplyResources(this.aboutToolStripMenuItem1, "aboutToolStripMenuItem1");
            this.aboutToolStripMenuItem1.Click += new System.EventHandler(this.aboutToolStripMenuItem1_Click);
            // 
            // FieldUpgradeForm
            // 
            this.AllowDrop = true;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(200)))), ((int)(((byte)(255)))));
            this.Controls.Add(this.panelFileCopy);
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.menuStrip1);
            this.Controls.Add(this.groupBoxTitle);
            this.Controls.Add(this.groupBoxMain);
            this.ForeColor = System.Drawing.Color.Black;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "FieldUpgradeForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Load += new System.EventHandler(this.FieldUpgradeForm_Load);
            this.groupBoxCableType.ResumeLayout(false);
            this.groupBoxCableType.PerformLayout();
            this.groupBoxLantekType.ResumeLayout(false);
            this.groupBoxLantekType.PerformLayout();
            this.groupBoxTitle.ResumeLayout(false);
            this.groupBoxTitle.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLogo)).EndInit();
            this.panelFileCopy.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxFileCopy)).EndInit();
            this.groupBoxMain.ResumeLayout(false);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

    }
    #endregion



        /// <summary>
        /// The timer is only configured here, with its interval and tick handler. The UpgradeForm
        /// is placed 5 pixels in from the left edge and 5 pixels above the bottom edge of this
        /// window, so it opens just below it. For example, a form at (100, 200) that is 400 high
        /// gives (105, 595).
        /// </summary>
        private void FieldUpgradeForm_Load(object sender, EventArgs e)
        {
            timer1.Interval = Constant.ProgressTaskInterval;
            timer1.Tick += new EventHandler(ProgressTimerTick);
            Point p = this.Location;
            p.Y = p.Y + (this.Size.Height - 5);
            p.X = p.X + 5;

            upgrade = new UpgradeForm(p, labelUpgrade, ref Versions);
        }
        /// <summary>
        /// Drops the timer and connection references and saves the settings. It then forces a
        /// collection, pumps pending messages and waits Constant.QtrSecond before the form closes.
        /// </summary>
        private void FieldUpgradeForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            timer1 = null;
            LantekConnection = null;

            storage.Save();

            GC.Collect();
            Application.DoEvents();
            System.Threading.Thread.Sleep(Constant.QtrSecond);
        }
        /// <summary>
        /// Runs a detection pass so the checklist can be shown for the right tester, and nothing
        /// proceeds unless it returns OK. The button is disabled for the whole of initiateUpgrade,
        /// which runs its message boxes and dialogs synchronously, so a second click cannot start
        /// another upgrade.
        /// </summary>
        private void UpgradeButton_Click(object sender, System.EventArgs e)
        {
            testerStatus = getTesterStatus();

            DialogResult result = DialogResult.Cancel;
            ChecklistForm form = new ChecklistForm(testerStatus.LT2Found, true);
            result = form.ShowDialog();

            if (result == DialogResult.OK)
            {
                buttonUpgrade.Enabled = false;
                initiateUpgrade();
                buttonUpgrade.Enabled = true;
            }
        }
        /// <summary>
        /// Walks the "Ports" device class with indices 0, 1, 2, … until EnumerateDevices returns
        /// non-zero. It returns true on the first description containing "Gadget", matched
        /// case-sensitively. For example, if index 0 returns a plain port name and index 1 returns
        /// a name containing Gadget, the result is true after two calls.
        /// </summary>
        private bool serialUSBGadget()
        {
            uint index = 0;
            StringBuilder value = new StringBuilder(string.Empty); 

            while (DevInfo.DeviceInfo.EnumerateDevices(index++, "Ports", value) == 0)
            {
                if (value.ToString().Contains("Gadget") == true)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// A new status object on every call, so results never carry over between passes.
        /// </summary>
        private TesterStatus getTesterStatus()
        {
            TesterStatus status = new TesterStatus();

            DiskDrive drive = new DiskDrive();
            drive.Find();

            status.LT1Found = drive.Found;
            status.LT2Found = serialUSBGadget();

            return status;
        }
        /// <summary>
        /// Offers an upgrade for whichever tester type is detected and loops only while nothing has
        /// started. The tries counter keeps the prompts and the no-tester message to the first
        /// pass.
        /// </summary>
        private void initiateUpgrade()
        {
            bool upgradeStarted = false;
            bool detectionList = false;
            int tries = 0;

            TesterStatus status = getTesterStatus();

            // A pass in which either tester flag is set always ends with upgradeStarted true,
            // whatever the user answers. Only the detection recheck below can turn it back to
            // false.
            do
            {
                // When a LantekI tester is present it is offered first. A LantekII tester is
                // offered only if the user declines that and it is still the first pass.
                if (status.LT1Found)
                {

                    if (MessageBox.Show(Localizer.Strings.GetString("UpgradeLANTEKI"), Localizer.Strings.GetString("LANTEKUpgrade"), MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        // The Version is rebuilt for the chosen type before StartUpgrade, because
                        // StartUpgrade passes Versions to a new UpgradeForm and the label shows
                        // its versions.
                        Versions = new Version(LantekType.LantekI, Pathnames.UpgradeDirectory);
                        UpgradeLabelUpdate();
                        StartUpgrade();
                    }
                    else
                    {
                        if (status.LT2Found == true && tries == 0)
                        {
                            if(MessageBox.Show(Localizer.Strings.GetString("UpgradeLANTEKII"), Localizer.Strings.GetString("LANTEKUpgrade"), MessageBoxButtons.YesNo) == DialogResult.Yes)
                            {
                                Versions = new Version(LantekType.LantekII, Pathnames.UpgradeDirectory);
                                UpgradeLabelUpdate();
                                StartUpgrade();
                            }
                        }
                    }
                    upgradeStarted = true;
                }
                else if (status.LT2Found == true)
                {
                    if (tries == 0)
                    {
                        if (MessageBox.Show(Localizer.Strings.GetString("UpgradeLANTEKII"), Localizer.Strings.GetString("LANTEKUpgrade"), MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            Versions = new Version(LantekType.LantekII, Pathnames.UpgradeDirectory);
                            UpgradeLabelUpdate();

                            StartUpgrade();
                        }
                        else
                        {
                            if(status.LT1Found && tries == 0)
                            {
                                ChecklistForm form = new ChecklistForm(status.LT2Found, true);
                                if (form.ShowDialog() != DialogResult.OK)
                                {
                                    break;
                                }
                                detectionList = true;
                            }
                        }
                    }
                    upgradeStarted = true;
                }
                else
                {
                    // With nothing detected, the first pass shows the message and tries becomes 1.
                    // The next pass breaks here, so the message appears once and the method
                    // returns.
                    if (tries != 0)
                    {
                        break;
                    }
                    MessageBox.Show(Localizer.Strings.GetString("NoTestersconnected"), Localizer.Strings.GetString("LANTEKUpgrade"));
                }

                tries++;

                // After a checklist shown in this pass, detection runs again. If either flag
                // changed, the state and tries are reset and the loop repeats with the new
                // hardware, so the prompts are offered afresh.
                if (detectionList == true)
                {
                    TesterStatus listStatus = getTesterStatus();

                    if (status.LT1Found != listStatus.LT1Found ||
                        status.LT2Found != listStatus.LT2Found)
                    {
                        upgradeStarted = detectionList = false;
                        status = listStatus;
                        tries = 0;
                    }
                }

            } while (upgradeStarted == false);
        }
        /// <summary>
        /// Disables this window while the upgrade dialog is in use. It uses the same bottom-left
        /// offset as the Load handler.
        /// </summary>
        private void StartUpgrade()
        {
            bool started = false;
            Point p = this.Location;
            p.Y = p.Y + (this.Size.Height - 5);
            p.X = p.X + 5;

            this.Enabled = false;
            // A disconnected UpgradeForm is replaced with a new one, built from the Versions just
            // chosen.
            if (upgrade.connected == false)
            {
                upgrade = new UpgradeForm(p, labelUpgrade, ref Versions);
            }

            UpgradeLabelUpdate();

            if(upgrade.connected == true)
            { 
                upgrade.UpdateLocation(p);
                // If the upgrade starts, this window grows by the dialog's height while the dialog
                // is shown modally, then shrinks back by the same amount.
                started = upgrade.StartUpgrade();       // Will determine the proper files to use

                if(started == true) 
                {
                    this.Height += upgrade.Height;
                    upgrade.ShowDialog();
                    this.Height -= upgrade.Height;
                }
                else 
                {
                    // If the upgrade did not start, the version is reset so that the next check
                    // queries the files again, and the tester status is cleared.
                    Versions.Initialize();           // Reset the version so that file query will occur
                    testerStatus = new TesterStatus(); // Start detection and update again
                }
            }

            this.Enabled = true;
        }
        /// <summary>
        /// Rebuilds the label only when CheckVersion reports true.
        /// </summary>
        private void DisplayVersion()
        {
            if (Versions.CheckVersion(Pathnames.UpgradeDirectory))
            {
                UpgradeLabelUpdate();
            }
        }
        /// <summary>
        /// Refreshes the version data, then builds a three-line label: the title, then the
        /// localized "From" word followed by the tester version, then the "To" word followed by the
        /// upgrade version.
        /// </summary>
        private void UpgradeLabelUpdate()
        {
            Versions.CheckVersion(Pathnames.UpgradeDirectory);

            string from = Localizer.Strings.GetString("From");
            string to = Localizer.Strings.GetString("To");
            int fromLength = from.Length;
            int toLength = to.Length;

            // Each word is padded to at least 8 characters. Then the word that was originally
            // shorter gains as many spaces as the difference between the two original lengths. For
            // example, with original lengths 9 and 12, neither is padded to 8, and the 9-character
            // word gains 3 spaces so both are 12.
            for (int count = fromLength; count < 8; count++)
                from += ' ';

            for (int count = toLength; count < 8; count++)
                to += ' ';

            if (fromLength > toLength)
            {
                for (int count = 0; count < fromLength - toLength; count++)
                    to += ' ';
            }
            else
            {
                for (int count = 0; count < toLength - fromLength; count++)
                    from += ' ';
            }

            labelUpgrade.Text = Localizer.Strings.GetString("LANTEKUpgrade") + '\n' + from + Versions.TesterVersion + '\n' + to + Versions.UpgradeVersion;
            // Refresh repaints straight away, so the new text shows even while a modal dialog or a
            // blocking call follows.
            labelUpgrade.Refresh();
        }
        /// <summary>
        /// Tests CultureInfo.CurrentCulture.Name for "zh", "ja" or "ko" anywhere in the name, so
        /// "zh-CN" gives true. SetLanguage itself does not change CurrentCulture.
        /// </summary>
        private bool asianLanguage()
        {
            if (System.Globalization.CultureInfo.CurrentCulture.Name.Contains("zh") ||
                System.Globalization.CultureInfo.CurrentCulture.Name.Contains("ja") ||
                System.Globalization.CultureInfo.CurrentCulture.Name.Contains("ko"))
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Pulls every caption from Localizer.Strings, so it must run after SetLanguage has loaded
        /// a resource set.
        /// </summary>
        private void TranslateText()
        {
            this.Text = Localizer.Strings.GetString("LANTEKUpgrade");
            groupBoxCableType.Text = Localizer.Strings.GetString("Cable");
            fileToolStripMenuItem1.Text = Localizer.Strings.GetString("File");
            exitToolStripMenuItem1.Text = Localizer.Strings.GetString("Exit");
            optionsToolStripMenuItem1.Text = Localizer.Strings.GetString("Options");
            aboutToolStripMenuItem1.Text = Localizer.Strings.GetString("About");
            helpToolStripMenuItem1.Text = Localizer.Strings.GetString("Help");
            radioButtonSerial.Text = Localizer.Strings.GetString("Serial");
            buttonUpgrade.Text = Localizer.Strings.GetString("Upgrade");
            labelMessage.Text = Localizer.Strings.GetString("LantekRebooting!");
            languageToolStripMenuItem1.Text = Localizer.Strings.GetString("Language");
            englishToolStripMenuItem1.Text = Localizer.Strings.GetString("English");
            françaisToolStripMenuItem.Text = Localizer.Strings.GetString("French");
            deutschToolStripMenuItem.Text = Localizer.Strings.GetString("German");
            italianoToolStripMenuItem.Text = Localizer.Strings.GetString("Italian");
            portugueseToolStripMenuItem1.Text = Localizer.Strings.GetString("Portuguese");
            españolToolStripMenuItem.Text = Localizer.Strings.GetString("Spanish");

            // The Korean, Chinese and Japanese menu entries use localized text only under an Asian
            // culture. Otherwise they keep fixed English captions.
            if (asianLanguage() == true)
            {
                koreanToolStripMenuItem1.Text = Localizer.Strings.GetString("Korean");
                chineseToolStripMenuItem1.Text = Localizer.Strings.GetString("Chinese");
                japaneseToolStripMenuItem1.Text = Localizer.Strings.GetString("Japanese");
            }
            else 
            {
                koreanToolStripMenuItem1.Text = "Korean";
                chineseToolStripMenuItem1.Text = "Chinese";
                japaneseToolStripMenuItem1.Text = "Japanese";
            }
        }
        /// <summary>
        /// Makes the same choice as the constructor: the stored language if there is one, otherwise
        /// the OS culture.
        /// </summary>
        private void SetOptions()
        {
            if(storage["Language"] != null) 
            {
                SetLanguage(storage["Language"].ToString());
            }
            else 
            {
                SetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
            }
        }
        /// <summary>
        /// Clears every language check mark first, so that exactly one is set again below on
        /// success. The input must have at least two characters, because the first two,
        /// lower-cased, name the resource file. For example, "fr-FR" gives "fr" and &lt;assembly
        /// directory&gt;\fr.resources.
        /// </summary>
        private void SetLanguage(string language)
        {
            englishToolStripMenuItem1.Checked = false;
            deutschToolStripMenuItem.Checked = false;
            italianoToolStripMenuItem.Checked = false;
            françaisToolStripMenuItem.Checked = false;
            chineseToolStripMenuItem1.Checked = false;
            japaneseToolStripMenuItem1.Checked = false;
            portugueseToolStripMenuItem1.Checked = false;
            koreanToolStripMenuItem1.Checked = false;
            españolToolStripMenuItem.Checked = false;

            currentLanguage = language.Substring(0, 2).ToLower();
            currentCulture = language;

            // Get the directory of this application
            string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);

            // Check for User specific language
            string resourceFile = directory + '\\';
            resourceFile += currentLanguage + ".resources";

            FileInfo fileInfo = new FileInfo(resourceFile);

            if (fileInfo.Exists)
            {
                // The two-letter code is also the base name of the file-based resource manager,
                // which reads from the assembly directory.
                Localizer.Strings = ResourceManager.CreateFileBasedResourceManager(currentLanguage, directory, null);

                switch (currentLanguage)
                {
                    case "de":  deutschToolStripMenuItem.Checked = true;
                                break;
                    case "fr":  françaisToolStripMenuItem.Checked = true;
                                break;
                    case "it":  italianoToolStripMenuItem.Checked = true;
                                break;
                    case "zh" :  chineseToolStripMenuItem1.Checked = true;
                                break;
                    case "ko" :  koreanToolStripMenuItem1.Checked = true;
                                break;
                    case "ja" :  japaneseToolStripMenuItem1.Checked = true;
                                break;
                    case "pt" :  portugueseToolStripMenuItem1.Checked = true;
                                break;
                    case "es" :  españolToolStripMenuItem.Checked = true;
                                break;
                    // "en" and any other code that has a resource file but no matching menu entry
                    // check English.
                    default:    englishToolStripMenuItem1.Checked = true;
                                break; 
                }
            }
            else
            {
                // Fall back to English
                currentLanguage = ("en");

                resourceFile = System.IO.Directory.GetCurrentDirectory() + '\\';
                resourceFile += currentLanguage + ".resources";

                fileInfo = new FileInfo(resourceFile);

                if (fileInfo.Exists)
                {
                    Localizer.Strings = ResourceManager.CreateFileBasedResourceManager(currentLanguage, ".", null);
                    MessageBox.Show("Language not supported.\nIDC will use English", "ERROR");
                    englishToolStripMenuItem1.Checked = true;
                }
                else
                {
                    MessageBox.Show("Default language resource file is missing, cannot continue.\nIDC will terminate now.\n", "FATAL ERROR");
                    // Returning here skips TranslateText and the storage update, so the captions
                    // keep their designer text and the stored language is not replaced.
                    return;
                }
            }
            TranslateText();

            // Stores the base name, for example "fr" or "en". On the next start that value passes
            // through the same two-letter logic.
            storage["Language"] = Localizer.Strings.BaseName;
        }
        private void DisplayMessages(string messages)
        {

        }
        /// <summary>
        /// Each language entry passes a full culture name. UpgradeLabelUpdate then rebuilds the
        /// version label, because its From and To words came from the old resource set.
        /// </summary>
        private void englishToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            SetLanguage("en-US");
            UpgradeLabelUpdate();
        }
        private void françaisToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SetLanguage("fr-FR");
            UpgradeLabelUpdate();
        }
        private void deutschToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SetLanguage("de-DE");
            UpgradeLabelUpdate();
        }
        private void italianoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SetLanguage("it-IT");
            UpgradeLabelUpdate();
        }

        private void españolToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SetLanguage("es-ES");
            UpgradeLabelUpdate();
        }
        private void chineseToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            SetLanguage("zh-CN");
            UpgradeLabelUpdate();
        }

        private void portugueseToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            SetLanguage("pt-PT");
            UpgradeLabelUpdate();
        }

        private void koreanToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            SetLanguage("ko-KR");
            UpgradeLabelUpdate();
        }

        private void japaneseToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            SetLanguage("ja-JP");
            UpgradeLabelUpdate();
        }
        /// <summary>
        /// Opens the help page only if the file exists, by starting the executable named in the
        /// call with the page path as its argument. Otherwise it shows a fixed English message.
        /// </summary>
        private void helpToolStripMenuItem2_Click(object sender, EventArgs e)
        {
            FileInfo fileInfo = new FileInfo(HelpFile);

            if (fileInfo.Exists)
            {
                Process.Start("IExplore.exe", HelpFile);
            }
            else
            {
                MessageBox.Show("Help file not found", "No Help");
            }
        }
        /// <summary>
        /// Shows the About box modally, owned by this window.
        /// </summary>
        private void aboutToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            AboutBox box = new AboutBox();
            box.ShowDialog(this);
        }
        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AboutBox box = new AboutBox();
            box.ShowDialog(this);
        }
        /// <summary>
        /// Saves the settings before exiting, as Escape does.
        /// </summary>
        private void exitToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            storage.Save();
            Application.Exit();
        }
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            storage.Save();
            Application.Exit();
        }
        /// <summary>
        /// Copies the newest firmware file from the upgrade directory to a location the user picks.
        /// The dialog starts at the first ready removable drive when there is one.
        /// </summary>
        private void saveAsToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            string drive = string.Empty;
            string volumeLabel = string.Empty;

            DriveInfo[] drives = DriveInfo.GetDrives();

            // Any exception while reading drive information ends the scan and is ignored. drive then
            // stays empty, and the dialog opens on the shell folder set below.
            try
            {
                foreach (DriveInfo di in drives)
                {
                    // Drives A: and B: and optical drives are skipped, as are removable drives
                    // that are not ready. Fixed and network drives fall through without being
                    // chosen, so the scan goes on.
                    if (di.Name.Contains("A:") || di.Name.Contains("B:") || di.DriveType == DriveType.CDRom)
                    {
                        continue;
                    }
                    else
                    {
                        if (di.DriveType == DriveType.Removable && di.IsReady == false)
                        {
                            continue;
                        }
                    }

                    // The first ready removable drive is taken, and its root, such as "E:\",
                    // becomes the dialog's starting folder.
                    if(di.DriveType == DriveType.Removable && di.IsReady == true)
                    {
                        volumeLabel = di.VolumeLabel;
                        drive += di.Name;
                        break;
                    }
                }
            }
            catch 
            { 
            }

            SaveFileDialog dlg = new SaveFileDialog();
            FileInfo lastModifiedImageFile = null;

            DirectoryInfo directory = new DirectoryInfo(Pathnames.UpgradeDirectory);
            FileInfo[] files = directory.GetFiles();

            // Starting at 0 means any file's ticks are larger. When two files have equal write
            // times, the first one listed is kept.
            long modified = 0;

            foreach (FileInfo fi in files)
            {
                // A case-sensitive substring test, so any name containing ".IDL" qualifies, not
                // only names ending in it.
                if (fi.Name.Contains(".IDL"))
                {
                    if (fi.LastWriteTime.Ticks > modified)
                    {
                        modified = fi.LastWriteTime.Ticks;
                        lastModifiedImageFile = fi;
                    }
                }
            }

            // With no firmware in the upgrade folder there is nothing to save.
            if (lastModifiedImageFile == null)
            {
                MessageBox.Show(Localizer.Strings.GetString("CantFindUpgradeFile"), Localizer.Strings.GetString("LANTEKUpgrade"));
                return;
            }

            dlg.DefaultExt = "IDL";
            dlg.Filter = "LanTEK firmware (*.IDL) |*.IDL";

            if(drive == string.Empty)
            {
                dlg.InitialDirectory = "::{20D04FE0-3AEA-1069-A2D8-08002B30309D}";
            }
            else
            {
                dlg.InitialDirectory = drive;
            }

            // The suggested target name is the source file's own name.
            dlg.FileName = lastModifiedImageFile.Name;

            DialogResult result = dlg.ShowDialog();
            if (result == DialogResult.OK)
            {
                // Overwrites an existing file of the same name at the chosen path.
                lastModifiedImageFile.CopyTo(dlg.FileName, true);
            }
        }

        #region Radio Button Event Handlers

        private void SerialMenuItem_Click(object sender, System.EventArgs e)
        {
            if (radioButtonLantekI.Checked)
            {
                storage["Cable"] = "Serial";
                radioButtonSerial.Checked = true;
            }
            if (radioButtonLantekII.Checked)
            {
                ErrorMessage(Localizer.Strings.GetString("LANTEKIIUSBOnly"),String.Empty);
            }
        }
        private void USBMenuItem_Click(object sender, System.EventArgs e)
        {
            radioButtonUSB.Checked = true;
            storage["Cable"] = "USB";
        }
        private void LantekIMenuItem_Click(object sender, System.EventArgs e)
        {
            radioButtonSerial.Enabled = true;
            radioButtonLantekI.Checked = true;
            LantekConnection.Type = LantekType.LantekI;
            storage["Lantek"] = LantekType.LantekI.ToString();
        }
        private void LantekIIMenuItem_Click(object sender, System.EventArgs e)
        {
            radioButtonSerial.Enabled = false;
            radioButtonLantekII.Checked = true;
            LantekConnection.Type = LantekType.LantekII;
            storage["Lantek"] = LantekType.LantekII.ToString();
        }
        /// <summary>
        /// CheckedChanged fires on both check and uncheck, so the handler acts only when this
        /// button becomes checked. It shows the cable group, enables both cable types, retypes the
        /// connection if there is one and stores the choice.
        /// </summary>
        private void radioButtonLantekI_CheckedChanged(object sender, System.EventArgs e)
        {
            if (radioButtonLantekI.Checked)
            {
                groupBoxCableType.Visible = true;
                radioButtonSerial.Enabled = true;
                radioButtonUSB.Enabled = true;
                if (LantekConnection != null)
                    LantekConnection.Type = LantekType.LantekI;
                storage["Lantek"] = LantekType.LantekI.ToString();
            }
        }
        private void radioButtonLantekII_CheckedChanged(object sender, System.EventArgs e)
        {
            // Choosing LantekII forces the serial button and hides the cable choice, so the serial
            // connection, when there is one, is the one used.
            if (radioButtonLantekII.Checked)
            {
                radioButtonSerial.Checked = true;
                groupBoxCableType.Visible = false;
                // The connection's type is updated only when a connection has already been
                // selected.
                if (LantekConnection != null)
                    LantekConnection.Type = LantekType.LantekII;
                storage["Lantek"] = LantekType.LantekII.ToString();
            }
        }
        /// <summary>
        /// Both cable buttons share one group box, so checking one unchecks the other and fires
        /// both handlers. Only the checked one acts.
        /// </summary>
        private void radioButtonSerial_CheckedChanged(object sender, System.EventArgs e)
        {
            if (radioButtonSerial.Checked)
            {
                storage["Cable"] = "Serial";
                    // From here on the progress timer and Escape handling use the serial device.
                    LantekConnection = LantekSerial;
            }
        }
        private void radioButtonUSB_CheckedChanged(object sender, System.EventArgs e)
        {
            if (radioButtonUSB.Checked)
            {
                storage["Cable"] = "USB";
                // From here on the progress timer and Escape handling use the USB device.
                LantekConnection = LantekUSB;
            }
        }


        #endregion

        private void ClearButton_Click(object sender, System.EventArgs e)
        {
        }

        #region Enable/Disable

        private void DisableControls()
        {
            buttonUpgrade.Enabled = false;
            exitToolStripMenuItem1.Enabled = false;
            aboutToolStripMenuItem1.Enabled = false;
            radioButtonLantekI.Enabled = false;
            radioButtonLantekII.Enabled = false;
            radioButtonSerial.Enabled = false;
            radioButtonUSB.Enabled = false;
        }
        /// <summary>
        /// Called by the progress handlers when a transfer ends, whether it succeeded or failed. It
        /// turns the upgrade button, menu entries and all four radio buttons back on.
        /// </summary>
        private void EnableControls()
        {
            exitToolStripMenuItem1.Enabled = true;
            aboutToolStripMenuItem1.Enabled = true;
            radioButtonLantekI.Enabled = true;
            radioButtonLantekII.Enabled = true;
            radioButtonSerial.Enabled = true;
            radioButtonUSB.Enabled = true;
            buttonUpgrade.Enabled = true;
        }
        #endregion
        /// <summary>
        /// Tick handler. The USB radio button decides which handler interprets
        /// LantekConnection.Progress; every other case goes to the serial handler.
        /// </summary>
        private void ProgressTimerTick(object sender, EventArgs eArgs)
        {
            if (this.timer1.Enabled)
            {
                // With no connection there is no progress to read.
                if (LantekConnection == null)
                {
                    return;
                }

                if (radioButtonUSB.Checked)
                {
                    USBProgressChanged(LantekConnection.Progress);
                }
                else
                {
                    SerialProgressChanged(LantekConnection.Progress);
                }
 
                    // The handlers can show modal message boxes, during which other events run,
                    // and the closing handler sets LantekConnection to null. So it is checked
                    // again before Progress is read.
                    if (LantekConnection == null)
                    {
                        return;
                    }
    
                // Success stops polling and re-enables the controls for either cable type.
                if (LantekConnection.Progress == TransferState.SuccessfulUpgrade)
                {
                    timer1.Stop();
                    EnableControls();
                }
            }
        }            
        /// <summary>
        /// An empty message becomes "Error". An empty title selects the MessageBox overload without
        /// a caption.
        /// </summary>
        private void ErrorMessage(string message, string title)
        {
            if (message == string.Empty)
            {
                message = "Error";
            }
            if (title == string.Empty)
            {
                MessageBox.Show(message);
            }
            else
            {
                MessageBox.Show(message, title);
            }
        }
        /// <summary>
        /// Maps only the six listed codes to localized text. Every other code, for example USBError
        /// or SerialPortError, gives "", and callers then show just the resource string they
        /// append.
        /// </summary>
        private string ConvertErrorToMessage(int progress)
        {
            string s = "";

            switch (progress)
            {
                case TransferState.UpgradeFilesNotFound:
                    s = Localizer.Strings.GetString("CantFindUpgradeFile");
                    break;
                case TransferState.ErrorWritingAppTmpFile:
                    s = Localizer.Strings.GetString("ErrorWritingAppTmpFile");
                    break;
                case TransferState.ErrorWritingOSTmpFile:
                    s = Localizer.Strings.GetString("ErrorWritingOSTmpFile");
                    break;
                case TransferState.AppDataMismatch:
                    s = Localizer.Strings.GetString("AppDataMismatch");
                    break;
                case TransferState.OSDataMismatch:
                    s = Localizer.Strings.GetString("OSDataMismatch");
                    break;
                case TransferState.FatalFileIOError:
                    s = Localizer.Strings.GetString("FatalFileIOError");
                    break;
            }
            return s;
        }
        /// <summary>
        /// Returns at once when the code equals the last one handled, so each state's actions, such
        /// as starting the worker or showing a box, run once per change. The handled code is
        /// recorded at the end.
        /// </summary>
        private void USBProgressChanged(int Progress)
        {
            if (Progress == progressvalue)
            {
                return;
            }

            switch (Progress)
            {
                case TransferState.StartUSBUpgrade:
                    DisplayMessages(LantekUSB.Name + ' ' + Localizer.Strings.GetString("mounted") + "\n" + 
                                    Localizer.Strings.GetString("Found") + ' ' + "app.img & sharkos.img" + ' ' +
                                    Localizer.Strings.GetString("Version") + ' ' + Versions.UpgradeVersion + '\n');

                    // RunWorkerAsync throws InvalidOperationException if the worker is still busy,
                    // so this case requires it to be idle. The half-second pause comes before the
                    // copy panel is shown.
                    backgroundFileCopy.RunWorkerAsync();
                    System.Threading.Thread.Sleep(Constant.HalfSecond);
                    panelFileCopy.Visible = true;
                    break;

                case TransferState.CopyFirstFile:
                    DisplayMessages(Localizer.Strings.GetString("Copy") + ' ' + "app.img" + ' ' + Localizer.Strings.GetString("to") + ' ' + LantekUSB.Name + " ... ");
                    break;

                case TransferState.FirstFileDone:
                    backgroundFileCopy.CancelAsync();
                    panelFileCopy.Visible = false;
                    break;

                case TransferState.CopySecondFile:
                    DisplayMessages(Localizer.Strings.GetString("Copy") + ' ' + "sharkos.img" + ' ' + Localizer.Strings.GetString("to") + ' ' + LantekUSB.Name + " ... ");

                    // Cancels the worker that was started for the first file, then waits up to 100
                    // × 100 ms, 10 seconds in all, for IsBusy to clear before starting it again.
                    backgroundFileCopy.CancelAsync();
                    int attempts = 0;
                    while (backgroundFileCopy.IsBusy == true && attempts++ < 100)
                    {
                        System.Threading.Thread.Sleep(100);
                    }

                    backgroundFileCopy.RunWorkerAsync();
                    System.Threading.Thread.Sleep(Constant.HalfSecond);
                    panelFileCopy.Visible = true;
                    break;

                case TransferState.ValidatingFiles:
                    DisplayMessages(Localizer.Strings.GetString("Done") + Localizer.Strings.GetString("Validating") + " .");
                    // The yellow message label is brought in front of the other controls to show
                    // the validation text.
                    labelMessage.Text = Localizer.Strings.GetString("ValidatingFiles");
                    labelMessage.Visible = true;
                    labelMessage.BringToFront();
                    backgroundFileCopy.CancelAsync();
                    panelFileCopy.Visible = false;
                    break;

                case TransferState.ErrorWritingAppTmpFile:
                case TransferState.ErrorWritingOSTmpFile:
                case TransferState.AppDataMismatch:
                case TransferState.OSDataMismatch:
                case TransferState.FatalFileIOError:
                case TransferState.USBError:
                    DisplayMessages(LantekUSB.Message);
                    string s = ConvertErrorToMessage(Progress);
                    // The converted text, which may be empty for USBError, is followed by the
                    // reboot instruction under the USB upgrade title.
                    ErrorMessage(s + Localizer.Strings.GetString("RebootLANTEK"), Localizer.Strings.GetString("USBUpgrade"));
                    panelFileCopy.Visible = false;
                    backgroundFileCopy.CancelAsync();
                    break;

                case TransferState.APPDataMatches:
                case TransferState.OSDataMatches:
                case TransferState.FilesOverwritten:
                case 92:
                case 94:
                case 96:
                case 98:
                case 99:
                    DisplayMessages(".");
                    break;

                // Success stops the timer, hides both panels and re-enables the controls after the
                // user dismisses the completion box.
                case TransferState.SuccessfulUpgrade:
                    timer1.Stop();
                    panelFileCopy.Visible = false;
                    labelMessage.Visible = false;
                    DisplayMessages(Localizer.Strings.GetString("Done"));
                    MessageBox.Show(Localizer.Strings.GetString("USBPressEscape"), Localizer.Strings.GetString("USBUpgradeComplete"));
                    backgroundFileCopy.CancelAsync();
                    EnableControls();
                    break;

                case TransferState.NoError:
                default:
                    break;
            }

            progressvalue = Progress;
        }
        /// <summary>
        /// Unlike the USB handler, repeats are filtered per case. The completion cases instead
        /// return while progressvalue is still 0, that is before any serial state has been
        /// recorded.
        /// </summary>
        private void SerialProgressChanged(int Progress)
        {
            string s = string.Empty;

            switch (Progress)
            {
                case TransferState.SendFirstFile:
                    if (Progress == progressvalue)
                    {
                        return;
                    }
                    backgroundFileCopy.RunWorkerAsync();
                    System.Threading.Thread.Sleep(Constant.HalfSecond);
                    panelFileCopy.Visible = true;

                    DisplayMessages(Localizer.Strings.GetString("ZModemFileTransfer") + ' ' + "sharkos.img" + ' ' + Localizer.Strings.GetString("to") + ' ' + Localizer.Strings.GetString("LANTEK") + '\n');
                    break;

                case TransferState.TesterRebooting:
                    if (Progress == progressvalue)
                    {
                        return;
                    }

                    DisplayMessages(Localizer.Strings.GetString("TesterRebootingMsg"));
                    
                    panelFileCopy.Visible = false;
                    // Only the French resource set gets a smaller bold font for the rebooting
                    // panel text; every other set gets the larger regular font.
                    if (Localizer.Strings.BaseName.Equals("fr"))
                    {
                        labelMessage.Font = new System.Drawing.Font("Arial", 17.75f , System.Drawing.FontStyle.Bold);
                    }
                    else
                    {
                        labelMessage.Font = new System.Drawing.Font("Arial", 21.75f , System.Drawing.FontStyle.Regular);
                    }
                    labelMessage.Text = Localizer.Strings.GetString("LANTEKRebootingPanel");
                    labelMessage.Visible = true;
                    labelMessage.BringToFront();
                    backgroundFileCopy.CancelAsync();
                    break;

                case TransferState.SendSecondFile:
                    if (Progress == progressvalue)
                    {
                        return;
                    }
                    labelMessage.Visible = false;
                    backgroundFileCopy.RunWorkerAsync();
                    System.Threading.Thread.Sleep(Constant.HalfSecond);
                    panelFileCopy.Visible = true;

                    DisplayMessages(Localizer.Strings.GetString("ZModemFileTransfer") + " app.img " + Localizer.Strings.GetString("to") + ' ' + Localizer.Strings.GetString("LANTEK") + "\n");
                    break;

                case TransferState.SendOneFile:
                    if (Progress == progressvalue)
                    {
                        return;
                    }
                    System.Threading.Thread.Sleep(Constant.HalfSecond);
                    panelFileCopy.Visible = true;
                    DisplayMessages(Localizer.Strings.GetString("ZModemFileTransfer") + ' ' + Localizer.Strings.GetString("UpgradeToLANTEKII"));
                    break;

                // Progress here is FileTransferOK or SuccessfulUpgrade, neither of which
                // ConvertErrorToMessage maps, so s is empty and the error box shows only the
                // appended resource string. Whether the box reports an error depends on
                // LantekSerial.Error.
                case TransferState.FileTransferOK:
                case TransferState.SuccessfulUpgrade:
                    if (progressvalue == 0)
                    {
                        return;
                    }
                    timer1.Stop();

                    EnableControls();

                    labelMessage.Visible = false;
                    if (LantekSerial.Error != TransferState.NoError)
                    {
                        DisplayMessages(LantekSerial.Message);

                        s = ConvertErrorToMessage(Progress);

                        ErrorMessage(s + Localizer.Strings.GetString("SerialUpgradeError"), Localizer.Strings.GetString("SerialUpgrade"));
                    }
                    else
                    {
                        DisplayMessages(Localizer.Strings.GetString("UpgradeFinished"));
                        ErrorMessage(Localizer.Strings.GetString("SerialUpgradeComplete"), String.Empty);
                    }
                    updateprogress = 0;
                    // Sets the serial button caption to fixed text. The connection is closed with
                    // true, and the UI thread then waits 2 seconds.
                    radioButtonSerial.Text = "Serial";
                    LantekConnection.Close(true);
                    System.Threading.Thread.Sleep(2000);
                    break;

                // Every serial failure code stops polling, hides the panels, re-enables the
                // controls and closes the connection with false. LantekII devices get their own
                // error text.
                case TransferState.SerialPortError:
                case TransferState.ErrorSending1stFile:
                case TransferState.DidNotGetTrueResponse:
                case TransferState.DidNotGetUploadResponse:
                case TransferState.ErrorSending2ndFile:
                case TransferState.SerialError:
                    
                    labelMessage.Visible = false;
                    timer1.Stop();
                    updateprogress = 0;
                    panelFileCopy.Visible = false;       // Reset upon error in upload
                    EnableControls();
                    backgroundFileCopy.CancelAsync();
                    DisplayMessages(LantekSerial.Message);
                    s = ConvertErrorToMessage(Progress);
                    if (LantekSerial.Type == LantekType.LantekII)
                    {
                        ErrorMessage(s + Localizer.Strings.GetString("SerialUpgradeErrorII"), Localizer.Strings.GetString("SerialUpgrade"));
                    }
                    else
                    {
                        ErrorMessage(s + Localizer.Strings.GetString("SerialUpgradeError"), Localizer.Strings.GetString("SerialUpgrade"));
                    }
                    LantekConnection.Close(false);
                    System.Threading.Thread.Sleep(2000);
                    break;
                // These codes, and any code not listed, cause no UI change. They are still
                // recorded below.
                case TransferState.NoError:
                case TransferState.StartSerialUpgrade:
                case TransferState.FileTransfering:
                case 94:
                case 95:
                case 96:
                case 97:
                case 98:
                default:
                    break;
            }
            // Recorded after the switch, so the next tick can see whether the state changed. Cases
            // that return early skip this.
            if (Progress != progressvalue)
            {
                progressvalue = Progress;
            }
        }
    }
}
