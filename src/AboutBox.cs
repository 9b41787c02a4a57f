using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using FieldUpgrade.Constants;

namespace FieldUpgrade
{
    /// <summary>
    /// Help > About: the tool's name, the program's version, the rights notice and the logo.
    /// </summary>
    public class AboutBox : System.Windows.Forms.Form
    {
        private PictureBox pictureBoxLogo;
        private Label labelTool;
        private Label labelVersion;
        private Label labelRights;
        private Button buttonOK;

        public AboutBox()
        {
            this.pictureBoxLogo = new PictureBox();
            this.labelTool = new Label();
            this.labelVersion = new Label();
            this.labelRights = new Label();
            this.buttonOK = new Button();

            this.pictureBoxLogo.Image = global::LantekUpgrade.Properties.Resources.ideallogo;
            this.pictureBoxLogo.Location = new Point(12, 12);
            this.pictureBoxLogo.Name = "pictureBoxLogo";
            this.pictureBoxLogo.Size = new Size(64, 64);
            this.pictureBoxLogo.TabStop = false;

            this.labelTool.AutoSize = true;
            this.labelTool.Location = new Point(88, 14);
            this.labelTool.Name = "labelTool";
            this.labelTool.Text = Localizer.Strings.GetString(GUILabels.LANTEKUpgradeTool);

            this.labelVersion.AutoSize = true;
            this.labelVersion.Location = new Point(88, 38);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Text = Localizer.Strings.GetString(GUILabels.SWVersion) + ' ' + Assembly.GetExecutingAssembly().GetName().Version;

            this.labelRights.AutoSize = true;
            this.labelRights.Location = new Point(88, 62);
            this.labelRights.Name = "labelRights";
            this.labelRights.Text = Localizer.Strings.GetString(GUILabels.AllRightsReserved);

            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new Point(232, 92);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(80, 26);
            this.buttonOK.TabIndex = 0;
            this.buttonOK.Text = Localizer.Strings.GetString(GUILabels.OK);

            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonOK;
            this.ClientSize = new Size(324, 130);
            this.Controls.Add(this.pictureBoxLogo);
            this.Controls.Add(this.labelTool);
            this.Controls.Add(this.labelVersion);
            this.Controls.Add(this.labelRights);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutBox";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = Localizer.Strings.GetString(GUILabels.AboutLANTEKUpgrade);
        }
    }
}
