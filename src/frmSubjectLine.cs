/*
 * Holds the alert subject twice: in the public text box and in a private copy of the last accepted
 * value. Setting _strSubjectLine writes both. While the dialog is open, the user edits only the
 * text box. On closing, OK copies the box into the private copy, and any other close copies the
 * private copy back into the box. After every close the two agree.
 */
using System;
using System.Windows.Forms;

namespace IMAlertsStudio
{
    /// <summary>
    /// Action > Subject Line: the subject of the alert. Send alert reads txtSubjectLine.Text.
    /// </summary>
    public class frmSubjectLine : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblSubjectLine;
        public System.Windows.Forms.TextBox txtSubjectLine;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private string strSubjectLine;

        /// <summary>
        /// The subject as last accepted with OK. Setting it (New Alert sets null) also sets the
        /// text box, which is what Send alert reads.
        /// </summary>
        public string _strSubjectLine
        {
            get { return this.strSubjectLine; }
            set
            {
                this.strSubjectLine = value;
                // A TextBox given null shows an empty box, and its Text then reads "" rather than
                // null.
                this.txtSubjectLine.Text = value;
            }
        }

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
            this.lblSubjectLine = new System.Windows.Forms.Label();
            this.txtSubjectLine = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblSubjectLine
            // 
            this.lblSubjectLine.AutoSize = true;
            this.lblSubjectLine.Location = new System.Drawing.Point(12, 15);
            this.lblSubjectLine.Name = "lblSubjectLine";
            this.lblSubjectLine.Size = new System.Drawing.Size(46, 13);
            this.lblSubjectLine.TabIndex = 0;
            this.lblSubjectLine.Text = "&Subject:";
            // 
            // txtSubjectLine
            // 
            this.txtSubjectLine.Location = new System.Drawing.Point(64, 12);
            this.txtSubjectLine.Name = "txtSubjectLine";
            this.txtSubjectLine.Size = new System.Drawing.Size(396, 20);
            this.txtSubjectLine.TabIndex = 1;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(304, 46);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(385, 46);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // frmSubjectLine
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(472, 81);
            this.Controls.Add(this.lblSubjectLine);
            this.Controls.Add(this.txtSubjectLine);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSubjectLine";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Subject Line";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmSubjectLine_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        public frmSubjectLine()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// OK keeps the text; Cancel puts back the subject the dialog was opened with.
        /// </summary>
        private void frmSubjectLine_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.DialogResult == DialogResult.OK)
            {
                this.strSubjectLine = this.txtSubjectLine.Text;
            }
            else
            {
                // After New Alert the copy is null, so closing with Cancel empties the box.
                this.txtSubjectLine.Text = this.strSubjectLine;
            }
        }
    }
}
