/*
 * Edits the sender candidates in an unbound grid that is copied from CGlobal.dtSenders each time
 * the form becomes visible. OK builds a new four-column string table from the grid and writes it
 * as XML under the user's application-data folder. It then makes that table CGlobal.dtSenders,
 * rebinds the Select From list through CGlobal.objFrmSelectFrom.vBind, and closes with
 * DialogResult OK. Cancel only closes, so the global table and the file stay as they were. When
 * CTesting.bTesting is set, one candidate is taken from the script after the form shows and is
 * saved through the same OK path.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;

namespace IMAlertsStudio
{
    /// <summary>
    /// Action > Manage From candidates (and the start, when the own account has no SIP address):
    /// edits the sender candidates in CGlobal.dtSenders. OK saves them to the Senders.xml that
    /// vNewAlert reads.
    /// </summary>
    public class frmSenders : Form
    {
        /// <summary>
        /// Element name of each row in Senders.xml, the table name vNewAlert reads it with.
        /// </summary>
        const string strTableName = "GARVIRIO-IMAlertsStudio-Senders";

        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// The grid and the table are matched by cell index 0 to 3 in the order DisplayName, Uri,
        /// UserName, UserDomain, so the column order must stay in step with both loops.
        /// </summary>
        private System.Windows.Forms.DataGridView dgvSenders;
        private System.Windows.Forms.DataGridViewTextBoxColumn colDisplayName;
        private System.Windows.Forms.DataGridViewTextBoxColumn colUri;
        private System.Windows.Forms.DataGridViewTextBoxColumn colUserName;
        private System.Windows.Forms.DataGridViewTextBoxColumn colUserDomain;
        /// <summary>
        /// Has no designer DialogResult; btnOK_Click sets it only after a successful save, so a
        /// failed save leaves the dialog open.
        /// </summary>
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
            this.dgvSenders = new System.Windows.Forms.DataGridView();
            this.colDisplayName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colUri = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colUserName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colUserDomain = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dgvSenders)).BeginInit();
            this.SuspendLayout();
            // 
            // dgvSenders
            // 
            this.dgvSenders.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvSenders.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvSenders.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dgvSenders.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvSenders.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colDisplayName,
            this.colUri,
            this.colUserName,
            this.colUserDomain});
            this.dgvSenders.Location = new System.Drawing.Point(12, 12);
            this.dgvSenders.Name = "dgvSenders";
            this.dgvSenders.Size = new System.Drawing.Size(600, 200);
            this.dgvSenders.TabIndex = 0;
            // 
            // colDisplayName
            // 
            this.colDisplayName.HeaderText = "Display name";
            this.colDisplayName.Name = "colDisplayName";
            // 
            // colUri
            // 
            this.colUri.HeaderText = "SIP URI";
            this.colUri.Name = "colUri";
            // 
            // colUserName
            // 
            this.colUserName.HeaderText = "User name";
            this.colUserName.Name = "colUserName";
            // 
            // colUserDomain
            // 
            this.colUserDomain.HeaderText = "Domain";
            this.colUserDomain.Name = "colUserDomain";
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.Location = new System.Drawing.Point(456, 224);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(537, 224);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // frmSenders
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(624, 259);
            this.Controls.Add(this.dgvSenders);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSenders";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Manage From candidates";
            this.VisibleChanged += new System.EventHandler(this.frmSenders_VisibleChanged);
            ((System.ComponentModel.ISupportInitialize)(this.dgvSenders)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        public frmSenders()
        {
            this.InitializeComponent();
        }

        private static void vLog(CTrace.eType iType, string strFunction, string strDescription)
        {
            try
            {
                CTrace.vLogMaster(iType, "frmSenders", strFunction, strDescription);
            }
            catch
            {
                ; //
            }
        }

        /// <summary>
        /// Fills the grid from the current table (vNewAlert replaces it). The grid is not bound,
        /// so Cancel leaves the table as it was. A scripted run fills in one candidate once the
        /// dialog is up.
        /// </summary>
        private void frmSenders_VisibleChanged(object sender, EventArgs e)
        {
            try
            {
                if (!this.Visible)
                {
                    return;
                }
                // Cleared first so that showing the dialog again does not duplicate the rows.
                this.dgvSenders.Rows.Clear();
                if (CGlobal.dtSenders != null)
                {
                    foreach (DataRow dr in CGlobal.dtSenders.Rows)
                    {
                        // A table lacking any of these four columns throws here; the exception is
                        // logged, and the grid keeps only the rows added so far.
                        this.dgvSenders.Rows.Add(dr["DisplayName"], dr["Uri"], dr["UserName"], dr["UserDomain"]);
                    }
                }

                if (CTesting.bTesting)
                {
                    // Posted to the message queue so that vScriptedAdd runs after the form has
                    // finished showing, not inside this event.
                    this.BeginInvoke(new MethodInvoker(this.vScriptedAdd));
                }
            }
            catch (Exception ex)
            {
                vLog(CTrace.eType.Exception, "frmSenders_VisibleChanged", "Exception. " + ex);
            }
        }

        /// <summary>
        /// Adds DisplayName, Uri, UserName, UserDomain from the script line and saves as OK does.
        /// Without arguments the dialog waits for the user.
        /// </summary>
        private void vScriptedAdd()
        {
            string strDisplayName = CTesting.GetArg();
            if (strDisplayName == null)
            {
                return;
            }
            this.dgvSenders.Rows.Add(strDisplayName, CTesting.GetArg(), CTesting.GetArg(), CTesting.GetArg());
            // Passes null because btnOK_Click does not use its arguments. On success it sets
            // DialogResult, which closes the dialog.
            this.btnOK_Click(null, null);
        }

        /// <summary>
        /// Makes CGlobal.dtSenders a new table of the grid's rows (rows left empty are dropped),
        /// writes it to Senders.xml and rebinds the Select From list to it.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                // Commits the cell being edited, so text still in the editor reaches Cells[].Value
                // and is saved.
                this.dgvSenders.EndEdit();
                // WriteXml needs the table name; vNewAlert's ReadXml finds the rows by it.
                DataTable dt = new DataTable(strTableName);
                dt.Columns.Add(new DataColumn("DisplayName", typeof(string)));
                dt.Columns.Add(new DataColumn("Uri", typeof(string)));
                dt.Columns.Add(new DataColumn("UserName", typeof(string)));
                dt.Columns.Add(new DataColumn("UserDomain", typeof(string)));
                foreach (DataGridViewRow r in this.dgvSenders.Rows)
                {
                    // Convert.ToString(null) gives "", so a blank cell has length 0. A row is
                    // dropped only when both the display name and the Uri are blank. Example: a
                    // row with only a user name and domain is dropped, but a row with only a
                    // display name is kept.
                    if (r.IsNewRow || (Convert.ToString(r.Cells[0].Value).Length == 0 && Convert.ToString(r.Cells[1].Value).Length == 0))
                    {
                        continue;
                    }
                    dt.Rows.Add(r.Cells[0].Value, r.Cells[1].Value, r.Cells[2].Value, r.Cells[3].Value);
                }

                string strFName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Contoso Labs", "IMAlertsStudio", "Senders.xml");
                // Creates any missing parent folders, as the first save needs; an existing folder
                // is left unchanged.
                Directory.CreateDirectory(Path.GetDirectoryName(strFName));
                // Writes no schema, so the reader must use the same table name to find the rows.
                // An empty table still writes a file with no rows.
                dt.WriteXml(strFName);
                vLog(CTrace.eType.Information, "btnOK_Click", "Saved " + dt.Rows.Count + " sender candidates to " + strFName);

                // Replaced only after the write succeeds, so a failed write keeps the earlier
                // table in memory.
                CGlobal.dtSenders = dt;

                // Rebinds the hidden list now, before the dialog closes. The list keeps its Uri if
                // the new table still has it; otherwise it shows the first row.
                CGlobal.objFrmSelectFrom.vBind();
                this.DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                vLog(CTrace.eType.Exception, "btnOK_Click", "Exception. " + ex);
            }
        }
    }
}
