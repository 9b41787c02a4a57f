using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace FieldUpgrade
{
    /// <summary>
    /// Main form windows
    /// </summary>
    partial class UpgradeForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Panel panelFileCopy;
        private System.Windows.Forms.PictureBox pictureBoxFileCopy;

        private System.Windows.Forms.Label labelMessage;
        private System.Windows.Forms.GroupBox groupBoxMain;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.GroupBox groupBoxProgress;

        /// <summary>
        /// clean up any resources being used
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// create and layout the children variables
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpgradeForm));
            this.panelFileCopy = new System.Windows.Forms.Panel();
            this.pictureBoxFileCopy = new System.Windows.Forms.PictureBox();
            this.labelMessage = new System.Windows.Forms.Label();
            this.groupBoxMain = new System.Windows.Forms.GroupBox();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.groupBoxProgress = new System.Windows.Forms.GroupBox();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.panelFileCopy.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxFileCopy)).BeginInit();
            this.groupBoxMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelFileCopy
            // 
            this.panelFileCopy.Controls.Add(this.pictureBoxFileCopy);
            this.panelFileCopy.Location = new System.Drawing.Point(10, 13);
            this.panelFileCopy.Name = "panelFileCopy";
            this.panelFileCopy.Size = new System.Drawing.Size(273, 54);
            this.panelFileCopy.TabIndex = 18;
            this.panelFileCopy.Visible = false;
            // 
            // pictureBoxFileCopy
            // 
            this.pictureBoxFileCopy.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxFileCopy.Image")));
            this.pictureBoxFileCopy.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBoxFileCopy.InitialImage = null;
            this.pictureBoxFileCopy.Location = new System.Drawing.Point(2, 2);
            this.pictureBoxFileCopy.Name = "pictureBoxFileCopy";
            this.pictureBoxFileCopy.Size = new System.Drawing.Size(270, 54);
            this.pictureBoxFileCopy.TabIndex = 0;
            this.pictureBoxFileCopy.TabStop = false;
            // 
            // labelMessage
            // 
            this.labelMessage.AutoSize = true;
            this.labelMessage.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))));
            this.labelMessage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.labelMessage.Font = new System.Drawing.Font("Arial", 21.75F);
            this.labelMessage.ForeColor = System.Drawing.Color.Red;
            this.labelMessage.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelMessage.Location = new System.Drawing.Point(6, 15);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Padding = new System.Windows.Forms.Padding(1, 9, 1, 10);
            this.labelMessage.Size = new System.Drawing.Size(254, 54);
            this.labelMessage.TabIndex = 16;
            this.labelMessage.Text = "Lantek Rebooting!";
            this.labelMessage.Visible = false;
            // 
            // groupBoxMain
            // 
            this.groupBoxMain.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.groupBoxMain.Controls.Add(this.progressBar1);
            this.groupBoxMain.Controls.Add(this.groupBoxProgress);
            this.groupBoxMain.Location = new System.Drawing.Point(4, 2);
            this.groupBoxMain.Margin = new System.Windows.Forms.Padding(0);
            this.groupBoxMain.MinimumSize = new System.Drawing.Size(290, 100);
            this.groupBoxMain.Name = "groupBoxMain";
            this.groupBoxMain.Padding = new System.Windows.Forms.Padding(0);
            this.groupBoxMain.Size = new System.Drawing.Size(290, 119);
            this.groupBoxMain.TabIndex = 17;
            this.groupBoxMain.TabStop = false;
            // 
            // progressBar1
            // 
            this.progressBar1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.progressBar1.Location = new System.Drawing.Point(12, 86);
            this.progressBar1.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(268, 20);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBar1.TabIndex = 12;
            // 
            // groupBoxProgress
            // 
            this.groupBoxProgress.Font = new System.Drawing.Font("Arial", 9F);
            this.groupBoxProgress.ForeColor = System.Drawing.Color.Black;
            this.groupBoxProgress.Location = new System.Drawing.Point(7, 70);
            this.groupBoxProgress.Margin = new System.Windows.Forms.Padding(0);
            this.groupBoxProgress.Name = "groupBoxProgress";
            this.groupBoxProgress.Padding = new System.Windows.Forms.Padding(0);
            this.groupBoxProgress.Size = new System.Drawing.Size(278, 40);
            this.groupBoxProgress.TabIndex = 15;
            this.groupBoxProgress.TabStop = false;
            this.groupBoxProgress.Text = " Progress ";
            // 
            // UpgradeForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(200)))), ((int)(((byte)(255)))));
            this.ClientSize = new System.Drawing.Size(300, 129);
            this.ControlBox = false;
            this.Controls.Add(this.panelFileCopy);
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.groupBoxMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(296, 0);
            this.Name = "UpgradeForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Upgrade";
            this.Load += new System.EventHandler(this.UpgradeForm_Load);
            this.panelFileCopy.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxFileCopy)).EndInit();
            this.groupBoxMain.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Timer timer1;
    }
}
