/*
 * Keeps the chosen alert sender as the selected row of a drop-down bound to CGlobal.dtSenders,
 * with Uri as the value and DisplayName as the text. Each time the form becomes visible, vBind
 * rebinds to the current table and keeps the earlier Uri if a row still has it. The Uri then
 * selected is remembered in objShownUri. Closing with anything but OK writes that Uri back, so the
 * list keeps the value it had before the dialog opened. frmSenders calls vBind after saving, so
 * the list follows the new table even while this form is hidden.
 */
using System;
using System.Data;
using System.Windows.Forms;

namespace IMAlertsStudio
{
    /// <summary>
    /// Action > Select From: picks the sender among the candidates in CGlobal.dtSenders. Logon
    /// reads txtSender.SelectedValue (the candidate's Uri) without showing the dialog.
    /// </summary>
    public class frmSelectFrom : Form
    {
        /// <summary>
        /// The sender list. vNewAlert clears it with SelectedValue = null, which a bound list
        /// rejects with ArgumentNullException (and vNewAlert would stop there); null clears the
        /// selection instead.
        /// </summary>
        public class CSenderList : ComboBox
        {
            /// <summary>
            /// Declared with new, so this setter runs only through a CSenderList reference; code
            /// holding the control as a ComboBox reaches the base setter.
            /// </summary>
            public new object SelectedValue
            {
                get { return base.SelectedValue; }
                set
                {
                    if (value == null)
                    {
                        // A bound list answers the first -1 by moving to its first row; the
                        // second one clears it.
                        this.SelectedIndex = -1;
                        this.SelectedIndex = -1;
                    }
                    else
                    {
                        base.SelectedValue = value;
                    }
                }
            }
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblSender;
        /// <summary>
        /// Public so other forms can read and clear the selection without showing this dialog.
        /// </summary>
        public CSenderList txtSender;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        /// <summary>
        /// The Uri selected when the dialog was shown; Cancel goes back to it.
        /// </summary>
        private object objShownUri;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region "InitializeComponent"
        /// <summary>
        /// DisplayMember and ValueMember must match the column names that frmSenders.btnOK_Click
        /// gives the table. DropDownList allows no typed text, and each button's DialogResult
        /// closes the modal dialog before FormClosing runs.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblSender = new System.Windows.Forms.Label();
            this.txtSender = new IMAlertsStudio.frmSelectFrom.CSenderList();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblSender
            // 
            this.lblSender.AutoSize = true;
            this.lblSender.Location = new System.Drawing.Point(12, 15);
            this.lblSender.Name = "lblSender";
            this.lblSender.Size = new System.Drawing.Size(33, 13);
            this.lblSender.TabIndex = 0;
            this.lblSender.Text = "&From:";
            // 
            // txtSender
            // 
            this.txtSender.DisplayMember = "DisplayName";
            this.txtSender.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.txtSender.FormattingEnabled = true;
            this.txtSender.Location = new System.Drawing.Point(60, 12);
            this.txtSender.Name = "txtSender";
            this.txtSender.Size = new System.Drawing.Size(300, 21);
            this.txtSender.TabIndex = 1;
            this.txtSender.ValueMember = "Uri";
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(204, 48);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(285, 48);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // frmSelectFrom
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(372, 83);
            this.Controls.Add(this.lblSender);
            this.Controls.Add(this.txtSender);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSelectFrom";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select From";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmSelectFrom_FormClosing);
            this.VisibleChanged += new System.EventHandler(this.frmSelectFrom_VisibleChanged);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        public frmSelectFrom()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Errors from the trace itself are swallowed, so logging inside a catch block cannot throw
        /// a second exception.
        /// </summary>
        private static void vLog(CTrace.eType iType, string strFunction, string strDescription)
        {
            try
            {
                CTrace.vLogMaster(iType, "frmSelectFrom", strFunction, strDescription);
            }
            catch
            {
                ; //
            }
        }

        /// <summary>
        /// Binds the list to the current CGlobal.dtSenders (vNewAlert replaces the table, the
        /// senders dialog changes it). A bound list selects its first row; the previous selection
        /// is kept while its Uri is still a candidate.
        /// </summary>
        public void vBind()
        {
            try
            {
                // Read before DataSource is assigned, because binding a table moves the selection
                // to that table's first row.
                object objUri = this.txtSender.SelectedValue;
                this.txtSender.DataSource = CGlobal.dtSenders;
                // With no earlier selection, or no table, the list keeps whatever the binding
                // gave: the first row, or nothing.
                if (objUri == null || CGlobal.dtSenders == null)
                {
                    return;
                }
                // Checks that the Uri is still a candidate before setting it. Example: if the
                // earlier Uri was removed, no row matches and the first row stays selected.
                foreach (DataRow dr in CGlobal.dtSenders.Rows)
                {
                    if (objUri.Equals(dr["Uri"]))
                    {
                        this.txtSender.SelectedValue = objUri;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                vLog(CTrace.eType.Exception, "vBind", "Exception. " + ex);
            }
        }

        private void frmSelectFrom_VisibleChanged(object sender, EventArgs e)
        {
            if (this.Visible)
            {
                // Rebinds before remembering, so objShownUri is the selection the user actually
                // sees when the dialog opens.
                this.vBind();
                this.objShownUri = this.txtSender.SelectedValue;
            }
        }

        private void frmSelectFrom_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // Closing with Esc or the window's close box also counts as not OK. If nothing was
                // selected when the dialog was shown, the current choice is left as it is.
                if (this.DialogResult != DialogResult.OK && this.objShownUri != null)
                {
                    this.txtSender.SelectedValue = this.objShownUri;
                }
            }
            catch (Exception ex)
            {
                vLog(CTrace.eType.Exception, "frmSelectFrom_FormClosing", "Exception. " + ex);
            }
        }
    }
}
