/*
 * A password prompt created once and reused. Each time it is shown, it clears and focuses the
 * password box. In a scripted run it fills the password from the action file's next field and
 * closes with OK. The caller reads the public fields after the dialog closes.
 */
using System;
using System.Windows.Forms;

namespace IMAlertsStudio
{
    /// <summary>
    /// Asks for the sender's password when the Lync client wants it (frmMain.vShowLogonDialog
    /// sets txtUri and reads txtPassword and optSavePassword after the dialog closes).
    /// </summary>
    public class frmLogon : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblUri;
        public System.Windows.Forms.TextBox txtUri;
        private System.Windows.Forms.Label lblPassword;
        public System.Windows.Forms.TextBox txtPassword;
        public System.Windows.Forms.CheckBox optSavePassword;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region "InitializeComponent"
        private void InitializeComponent()
        {
            this.lblUri = new System.Windows.Forms.Label();
            this.txtUri = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.optSavePassword = new System.Windows.Forms.CheckBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblUri
            // 
            this.lblUri.AutoSize = true;
            this.lblUri.Location = new System.Drawing.Point(12, 15);
            this.lblUri.Name = "lblUri";
            this.lblUri.Size = new System.Drawing.Size(44, 13);
            this.lblUri.TabIndex = 0;
            this.lblUri.Text = "Sign-in:";
            // 
            // txtUri
            // 
            this.txtUri.Location = new System.Drawing.Point(80, 12);
            this.txtUri.Name = "txtUri";
            this.txtUri.ReadOnly = true;
            this.txtUri.Size = new System.Drawing.Size(280, 20);
            this.txtUri.TabIndex = 1;
            this.txtUri.TabStop = false;
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new System.Drawing.Point(12, 41);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(56, 13);
            this.lblPassword.TabIndex = 2;
            this.lblPassword.Text = "&Password:";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(80, 38);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(280, 20);
            this.txtPassword.TabIndex = 3;
            // 
            // optSavePassword
            // 
            this.optSavePassword.AutoSize = true;
            this.optSavePassword.Location = new System.Drawing.Point(80, 64);
            this.optSavePassword.Name = "optSavePassword";
            this.optSavePassword.Size = new System.Drawing.Size(100, 17);
            this.optSavePassword.TabIndex = 4;
            this.optSavePassword.Text = "&Save password";
            this.optSavePassword.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(204, 92);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 5;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(285, 92);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // frmLogon
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(372, 127);
            this.Controls.Add(this.lblUri);
            this.Controls.Add(this.txtUri);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.optSavePassword);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmLogon";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Logon";
            this.VisibleChanged += new System.EventHandler(this.frmLogon_VisibleChanged);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        public frmLogon()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Clears the password each time; a scripted run answers with the line's next field.
        /// </summary>
        private void frmLogon_VisibleChanged(object sender, EventArgs e)
        {
            // VisibleChanged also fires on hide; returning here keeps the typed password for the
            // caller to read after closing.
            if (!this.Visible)
            {
                return;
            }
            // The form is reused, so an earlier entry would otherwise show up again.
            this.txtPassword.Text = "";
            this.ActiveControl = this.txtPassword;
            if (CTesting.bTesting)
            {
                // Queued to run after this event returns, once the dialog is showing, so setting
                // DialogResult can close it.
                this.BeginInvoke(new MethodInvoker(this.vScriptedPassword));
            }
        }

        private void vScriptedPassword()
        {
            string strPassword = CTesting.GetArg();
            // With no field left, the dialog stays open for manual entry.
            if (strPassword != null)
            {
                this.txtPassword.Text = strPassword;
                this.DialogResult = DialogResult.OK;
            }
        }
    }
}
