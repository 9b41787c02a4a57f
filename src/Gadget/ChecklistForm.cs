using System;
using System.Drawing;
using System.Windows.Forms;

using FieldUpgrade.Constants;

namespace FieldUpgrade.Gadget
{
    /// <summary>
    /// The steps the user confirms before the tester is detected: one check box a step, for the
    /// serial (type II) or the USB drive (type I) upgrade. With mustCheckAll, OK closes the dialog
    /// only when every box is ticked.
    /// </summary>
    public class ChecklistForm : System.Windows.Forms.Form
    {
        private static readonly string[] USBSteps = { GUILabels.UploadTests, GUILabels.ConnectACPower, GUILabels.PowerOnHandset, GUILabels.ConnectUSBCable, GUILabels.PressShiftEscape, GUILabels.ShowsUSBUpgrade };
        private static readonly string[] SerialSteps = { GUILabels.UploadTests, GUILabels.ConnectACPower, GUILabels.PowerOnHandset, GUILabels.ConnectSerialCable, GUILabels.MainScreenVisible };

        private CheckBox[] checkBoxSteps;
        private Button buttonCheckAll;
        private Button buttonClearAll;
        private Button buttonOK;
        private Button buttonCancel;
        private bool mustCheckAll;

        public ChecklistForm(bool serial, bool mustCheckAll)
        {
            this.mustCheckAll = mustCheckAll;
            InitializeComponent(serial ? SerialSteps : USBSteps);
            this.Text = Localizer.Strings.GetString(serial ? GUILabels.SerialUpgradeChecklist : GUILabels.USBUpgradeChecklist);
        }

        private void InitializeComponent(string[] steps)
        {
            int y = 12;
            int width = 360;
            this.checkBoxSteps = new CheckBox[steps.Length];
            for (int i = 0; i < steps.Length; i++)
            {
                CheckBox box = new CheckBox();
                box.AutoSize = true;
                box.Location = new Point(16, y);
                box.Name = "checkBox" + steps[i];
                box.TabIndex = i;
                box.Text = Localizer.Strings.GetString(steps[i]);
                this.Controls.Add(box);
                this.checkBoxSteps[i] = box;
                width = Math.Max(width, box.PreferredSize.Width + 32);
                y += 28;
            }
            y += 8;
            this.buttonCheckAll = NewButton(GUILabels.CheckAll, 12, y, steps.Length);
            this.buttonClearAll = NewButton(GUILabels.ClearAll, 100, y, steps.Length + 1);
            this.buttonOK = NewButton(GUILabels.OK, width - 176, y, steps.Length + 2);
            this.buttonCancel = NewButton(GUILabels.Cancel, width - 88, y, steps.Length + 3);
            this.buttonCheckAll.Click += new EventHandler(this.buttonCheckAll_Click);
            this.buttonClearAll.Click += new EventHandler(this.buttonClearAll_Click);
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            this.buttonCancel.DialogResult = DialogResult.Cancel;

            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(width, y + 38);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ChecklistForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
        }

        private Button NewButton(string label, int x, int y, int tabIndex)
        {
            Button button = new Button();
            button.Location = new Point(x, y);
            button.Name = "button" + label;
            button.Size = new Size(80, 26);
            button.TabIndex = tabIndex;
            button.Text = Localizer.Strings.GetString(label);
            this.Controls.Add(button);
            return button;
        }

        private void buttonCheckAll_Click(object sender, EventArgs e)
        {
            foreach (CheckBox box in checkBoxSteps)
                box.Checked = true;
        }

        private void buttonClearAll_Click(object sender, EventArgs e)
        {
            foreach (CheckBox box in checkBoxSteps)
                box.Checked = false;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            if (mustCheckAll && Array.Exists(checkBoxSteps, box => !box.Checked))
            {
                MessageBox.Show(this, Localizer.Strings.GetString(GUILabels.BoxMustBeChecked), this.Text);
                return;
            }
            this.DialogResult = DialogResult.OK;
        }
    }
}
