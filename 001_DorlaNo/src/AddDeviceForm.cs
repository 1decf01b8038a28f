/*
 * A modal dialog that collects a device address and display name and hands them back to the caller
 * once it closes with OK. The OK handler keeps the dialog open until both fields are non-empty.
 * After that, callers read DeviceAddress, DeviceName or the composed Uri. The two-argument
 * constructor prefills both fields and retitles the window for editing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DorlaNo
{
    public class AddDeviceForm : Form
    {
        private IContainer components;
        private TextBox addrTextBox;
        private Label label1;
        private Button cancelbutton;
        private Label label2;
        private TextBox nameTextBox;
        private Button okbutton;

        public string DeviceAddress => addrTextBox.Text;
        public string DeviceName => nameTextBox.Text;
        public Uri Uri
        {
            get
            {
                string temp = addrTextBox.Text;
                if(temp.StartsWith("http://"))
                {
                    temp = temp.Substring(7);
                }
                else if(temp.StartsWith("https://"))
                {
                    temp = temp.Substring(8);
                }
                temp = "https://" + temp;
                if (!temp.EndsWith("/")) { temp += "/"; }
                temp += "?name=" + Uri.EscapeDataString(this.DeviceName) + "&conntype=manual";
                Uri uri = new Uri(temp);

                return uri;
            }
        }

        public AddDeviceForm()
        {
            InitializeComponent();
        }

        public AddDeviceForm(string existingAddr, string existingName)
        {
            InitializeComponent();
            // Edit mode needs both values; if either is null or empty, the form stays titled and
            // blank as for adding.
            if (!String.IsNullOrEmpty(existingAddr) && !String.IsNullOrEmpty(existingName))
            {
                this.Text = "Edit Device";
                addrTextBox.Text = existingAddr;
                nameTextBox.Text = existingName;
            }
        }

        private void okbutton_Click(object sender, EventArgs e)
        {
            // Returning without setting DialogResult keeps the dialog open so the user can correct
            // the entry.
            if(addrTextBox.Text.Length == 0)
            {
                MessageBox.Show("Device address cannot be empty", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if(nameTextBox.Text.Length == 0)
            {
                MessageBox.Show("Device name cannot be empty", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void cancelbutton_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// AcceptButton and CancelButton route Enter and Escape to the OK and Cancel handlers, so
        /// Enter runs the same validation.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AddDeviceForm));
            this.addrTextBox = new TextBox();
            this.label1 = new Label();
            this.cancelbutton = new Button();
            this.label2 = new Label();
            this.nameTextBox = new TextBox();
            this.okbutton = new Button();
            this.SuspendLayout();
            // 
            // addrTextBox
            // 
            this.addrTextBox.Location = new Point(12, 35);
            this.addrTextBox.Name = "addrTextBox";
            this.addrTextBox.Size = new Size(350, 23);
            this.addrTextBox.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 17);
            this.label1.Name = "label1";
            this.label1.Size = new Size(85, 15);
            this.label1.TabIndex = 1;
            this.label1.Text = "Device address";
            // 
            // cancelbutton
            // 
            this.cancelbutton.BackColor = Color.FromArgb(1, 33, 105);
            this.cancelbutton.ForeColor = Color.White;
            this.cancelbutton.Location = new Point(287, 131);
            this.cancelbutton.Name = "cancelbutton";
            this.cancelbutton.Size = new Size(75, 32);
            this.cancelbutton.TabIndex = 3;
            this.cancelbutton.Text = "Cancel";
            this.cancelbutton.UseVisualStyleBackColor = false;
            this.cancelbutton.Click += new EventHandler(this.cancelbutton_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 70);
            this.label2.Name = "label2";
            this.label2.Size = new Size(75, 15);
            this.label2.TabIndex = 4;
            this.label2.Text = "Device name";
            // 
            // nameTextBox
            // 
            this.nameTextBox.Location = new Point(12, 88);
            this.nameTextBox.Name = "nameTextBox";
            this.nameTextBox.Size = new Size(350, 23);
            this.nameTextBox.TabIndex = 1;
            // 
            // okbutton
            // 
            this.okbutton.BackColor = Color.FromArgb(1, 33, 105);
            this.okbutton.ForeColor = Color.White;
            this.okbutton.Location = new Point(206, 131);
            this.okbutton.Name = "okbutton";
            this.okbutton.Size = new Size(75, 32);
            this.okbutton.TabIndex = 2;
            this.okbutton.Text = "Ok";
            this.okbutton.UseVisualStyleBackColor = false;
            this.okbutton.Click += new EventHandler(this.okbutton_Click);
            // 
            // AddDeviceForm
            // 
            this.AcceptButton = this.okbutton;
            this.AutoScaleDimensions = new SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelbutton;
            this.ClientSize = new Size(373, 173);
            this.Controls.Add(this.okbutton);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.nameTextBox);
            this.Controls.Add(this.cancelbutton);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.addrTextBox);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "AddDeviceForm";
            this.Text = "Add New Device";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
