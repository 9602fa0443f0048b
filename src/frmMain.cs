/*
 * Runs the main window for composing an instant-message alert, choosing a sender, loading
 * recipients and sending the alert to each recipient in turn, with every outcome shown in a
 * results grid. Most state passes through static fields on CGlobal: the sender URI, user name and
 * domain, the HTML body, subject, priority, and the recipients and outcome tables. Logon and
 * sending run on worker threads, and each touch of the UI goes back through Invoke to the progress
 * and completion methods. The composing page is an HTML page in a WebBrowser, read and updated
 * through script calls. The usual order is to add recipients, select a sender, log on and then
 * send.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;


namespace IMAlertsStudio
{
    public class frmMain : Form
    {
        #region "enums, delegates"
        /// <summary>
        /// Lets code outside the form trigger menu actions through vDo.
        /// </summary>
        public delegate void ___vDo(eDo iDo);
        public enum eDo
        {
            logon,
            logout,
            addSingleFrom,
            addFrom,
            selectFrom,
            addRecipients,
            sendAlert,
            exit
        };
        /// <summary>
        /// Matches vShowLogonDialog, so that method can be handed out as a callback.
        /// </summary>
        public delegate void ___vShowLogonDialog( string strUserUri, out DialogResult dr, out string strData, out bool bSave );
        /// <summary>
        /// Matches ShowSignoutConfirmation.
        /// </summary>
        public delegate DialogResult ___ShowConfirmSignOut();
        /// <summary>
        /// The private delegates below are used only with Invoke, to run progress and completion
        /// updates on the form's thread from the logon and send threads.
        /// </summary>
        private delegate void ___LogonProgress(string strStatus, int iValue, int iMax);
        private delegate void ___LogonCompleted(bool bSuccess, int hr);
        private delegate void ___SendMessageProgress(string strStatus, int iValue, int iMax);
        private delegate void ___SendMessageCompleted();
        #endregion

        #region "components..."
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem actionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem logonToolStripMenuItem;
        private System.Windows.Forms.StatusStrip ssMain;
        private System.Windows.Forms.ToolStripStatusLabel sslMain;
        private System.Windows.Forms.ToolStripMenuItem sendMessageToolStripMenuItem;
        private System.Windows.Forms.TabControl tcMain;
        private System.Windows.Forms.TabPage tpComposing;
        private System.Windows.Forms.WebBrowser wbCommunicator;
        private System.Windows.Forms.TabPage tpAddressing;
        private System.Windows.Forms.TabPage tpResults;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem recipientToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addSingleToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addGroupToolStripMenuItem;
        private System.Windows.Forms.DataGridView dgvRecipients;
        private System.Windows.Forms.ToolStripMenuItem resetListToolStripMenuItem;
        private System.Windows.Forms.DataGridView dgvResults;
        private System.Windows.Forms.ToolStripMenuItem logoutToolStripMenuItem;
        private System.Windows.Forms.ToolStripProgressBar spbMain;
        private System.Windows.Forms.ToolStripMenuItem addMultipleToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem selectSenderToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem manageCandidatesToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem subjectLineToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripMenuItem alertPriorityToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem urgentToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem normalToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem nonUrgentToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem viewToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem composingToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addressingToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem resultsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem newAlertToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem logStatusToolStripMenuItem;
        /// <summary>
        /// Holds the worker thread currently running vLogon. It is replaced whenever
        /// vLogonCompleted starts a retry.
        /// </summary>
        internal System.Threading.Thread tLogon;
        /// <summary>
        /// Counts failed logon attempts since the last Logon click; vLogonCompleted reads it to
        /// allow a single retry.
        /// </summary>
        private int iLogonTry;
        /// <summary>
        /// Static counter that vExit raises atomically, so only the first exit request does the
        /// shutdown work.
        /// </summary>
        private static int iExit;

        /// <summary>
        /// Disposes the designer container when called from Dispose(), not from a finalizer, and
        /// then lets the base Form release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
#endregion
        #region "InitializeComponent"
        /// <summary>
        /// Builds the window as a 3x3 table: a 20-pixel menu row, a tab control filling the middle
        /// column (the side columns are zero width), and a 20-pixel status row. The tabs hold the
        /// composing browser, the recipients grid and the results grid. Logon, Send alert and
        /// Logout start disabled, and later handlers enable them. Normal is the checked priority,
        /// and the Recipients menu is hidden, so "Reset list" is only reachable if it is made
        /// visible. Every Click handler and the Load and FormClosed events are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.actionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newAlertToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.manageCandidatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.selectSenderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.addMultipleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.subjectLineToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.alertPriorityToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.urgentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.normalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.nonUrgentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.logonToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.sendMessageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.logoutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.composingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addressingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.resultsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.recipientToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addSingleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addGroupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.resetListToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ssMain = new System.Windows.Forms.StatusStrip();
            this.sslMain = new System.Windows.Forms.ToolStripStatusLabel();
            this.spbMain = new System.Windows.Forms.ToolStripProgressBar();
            this.tcMain = new System.Windows.Forms.TabControl();
            this.tpComposing = new System.Windows.Forms.TabPage();
            this.wbCommunicator = new System.Windows.Forms.WebBrowser();
            this.tpAddressing = new System.Windows.Forms.TabPage();
            this.dgvRecipients = new System.Windows.Forms.DataGridView();
            this.tpResults = new System.Windows.Forms.TabPage();
            this.dgvResults = new System.Windows.Forms.DataGridView();
            this.logStatusToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tableLayoutPanel1.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.ssMain.SuspendLayout();
            this.tcMain.SuspendLayout();
            this.tpComposing.SuspendLayout();
            this.tpAddressing.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvRecipients)).BeginInit();
            this.tpResults.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvResults)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 0F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 0F));
            this.tableLayoutPanel1.Controls.Add(this.menuStrip1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.ssMain, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.tcMain, 1, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(829, 539);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // menuStrip1
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.menuStrip1, 3);
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.actionToolStripMenuItem,
            this.viewToolStripMenuItem,
            this.helpToolStripMenuItem,
            this.recipientToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(829, 20);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // actionToolStripMenuItem
            // 
            this.actionToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newAlertToolStripMenuItem,
            this.toolStripSeparator3,
            this.manageCandidatesToolStripMenuItem,
            this.selectSenderToolStripMenuItem,
            this.toolStripSeparator2,
            this.addMultipleToolStripMenuItem,
            this.toolStripSeparator4,
            this.subjectLineToolStripMenuItem,
            this.alertPriorityToolStripMenuItem,
            this.toolStripSeparator6,
            this.logonToolStripMenuItem,
            this.toolStripSeparator1,
            this.sendMessageToolStripMenuItem,
            this.toolStripSeparator5,
            this.logoutToolStripMenuItem,
            this.exitToolStripMenuItem1});
            this.actionToolStripMenuItem.Name = "actionToolStripMenuItem";
            this.actionToolStripMenuItem.Size = new System.Drawing.Size(49, 16);
            this.actionToolStripMenuItem.Text = "&Action";
            // 
            // newAlertToolStripMenuItem
            // 
            this.newAlertToolStripMenuItem.Name = "newAlertToolStripMenuItem";
            this.newAlertToolStripMenuItem.Size = new System.Drawing.Size(194, 22);
            this.newAlertToolStripMenuItem.Text = "&New Alert";
            this.newAlertToolStripMenuItem.Click += new System.EventHandler(this.newAlertToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(191, 6);
            // 
            // manageCandidatesToolStripMenuItem
            // 
            this.manageCandidatesToolStripMenuItem.Name = "manageCandidatesToolStripMenuItem";
            this.manageCandidatesToolStripMenuItem.Size = new System.Drawing.Size(194, 22);
            this.manageCandidatesToolStripMenuItem.Text = "&Manage From candidates";
            this.manageCandidatesToolStripMenuItem.Click += new System.EventHandler(this.manageCandidatesToolStripMenuItem_Click);
            // 
            // selectSenderToolStripMenuItem
            // 
            this.selectSenderToolStripMenuItem.Name = "selectSenderToolStripMenuItem";
            this.selectSenderToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.F | System.Windows.Forms.Keys.Alt)));
            this.selectSenderToolStripMenuItem.Size = new System.Drawing.Size(194, 22);
            this.selectSenderToolStripMenuItem.Text = "Select &From";
            this.selectSenderToolStripMenuItem.Click += new System.EventHandler(this.selectSenderToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(191, 6);
            // 
            // addMultipleToolStripMenuItem
            // 
            this.addMultipleToolStripMenuItem.Name = "addMultipleToolStripMenuItem";
            this.addMultipleToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.R | System.Windows.Forms.Keys.Alt)));
            this.addMultipleToolStripMenuItem.Size = new System.Drawing.Size(194, 22);
            this.addMultipleToolStripMenuItem.Text = "Add &Recipients";
            this.addMultipleToolStripMenuItem.Click += new System.EventHandler(this.addMultipleToolStripMenuItem_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(191, 6);
            // 
            // subjectLineToolStripMenuItem
            // 
            this.subjectLineToolStripMenuItem.Name = "subjectLineToolStripMenuItem";
            this.subjectLineToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.J | System.Windows.Forms.Keys.Alt)));
            this.subjectLineToolStripMenuItem.Size = new System.Drawing.Size(194, 22);
            this.subjectLineToolStripMenuItem.Text = "Sub&ject Line";
            this.subjectLineToolStripMenuItem.Click += new System.EventHandler(this.subjectLineToolStripMenuItem_Click);
            // 
            // alertPriorityToolStripMenuItem
            // 
            this.alertPriorityToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.urgentToolStripMenuItem,
            this.normalToolStripMenuItem,
            this.nonUrgentToolStripMenuItem});
            this.alertPriorityToolStripMenuItem.Name = "alertPriorityToolStripMenuItem";
            this.alertPriorityToolStripMenuItem.Size = new System.Drawing.Size(194, 22);
            this.alertPriorityToolStripMenuItem.Text = "Alert &Priority";
            // 
            // urgentToolStripMenuItem
            // 
            this.urgentToolStripMenuItem.CheckOnClick = true;
            this.urgentToolStripMenuItem.Name = "urgentToolStripMenuItem";
            this.urgentToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.U | System.Windows.Forms.Keys.Alt)));
            this.urgentToolStripMenuItem.Size = new System.Drawing.Size(142, 22);
            this.urgentToolStripMenuItem.Text = "&Urgent";
            this.urgentToolStripMenuItem.Click += new System.EventHandler(this.urgentToolStripMenuItem_Click);
            // 
            // normalToolStripMenuItem
            // 
            this.normalToolStripMenuItem.Checked = true;
            this.normalToolStripMenuItem.CheckOnClick = true;
            this.normalToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.normalToolStripMenuItem.Name = "normalToolStripMenuItem";
            this.normalToolStripMenuItem.Size = new System.Drawing.Size(142, 22);
            this.normalToolStripMenuItem.Text = "&Normal";
            this.normalToolStripMenuItem.Click += new System.EventHandler(this.normalToolStripMenuItem_Click);
            // 
            // nonUrgentToolStripMenuItem
            // 
            this.nonUrgentToolStripMenuItem.CheckOnClick = true;
            this.nonUrgentToolStripMenuItem.Name = "nonUrgentToolStripMenuItem";
            this.nonUrgentToolStripMenuItem.Size = new System.Drawing.Size(142, 22);
            this.nonUrgentToolStripMenuItem.Text = "N&on-Urgent";
            this.nonUrgentToolStripMenuItem.Click += new System.EventHandler(this.nonUrgentToolStripMenuItem_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(191, 6);
            // 
            // logonToolStripMenuItem
            // 
            this.logonToolStripMenuItem.Enabled = false;
            this.logonToolStripMenuItem.Name = "logonToolStripMenuItem";
            this.logonToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.L | System.Windows.Forms.Keys.Alt)));
            this.logonToolStripMenuItem.Size = new System.Drawing.Size(194, 22);
            this.logonToolStripMenuItem.Text = "&Logon";
            this.logonToolStripMenuItem.Click += new System.EventHandler(this.logonToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(191, 6);
            // 
            // sendMessageToolStripMenuItem
            // 
            this.sendMessageToolStripMenuItem.Enabled = false;
            this.sendMessageToolStripMenuItem.Name = "sendMessageToolStripMenuItem";
            this.sendMessageToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.S | System.Windows.Forms.Keys.Alt)));
            this.sendMessageToolStripMenuItem.Size = new System.Drawing.Size(194, 22);
            this.sendMessageToolStripMenuItem.Text = "&Send alert";
            this.sendMessageToolStripMenuItem.Click += new System.EventHandler(this.sendMessageToolStripMenuItem_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(191, 6);
            // 
            // logoutToolStripMenuItem
            // 
            this.logoutToolStripMenuItem.Enabled = false;
            this.logoutToolStripMenuItem.Name = "logoutToolStripMenuItem";
            this.logoutToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.O | System.Windows.Forms.Keys.Alt)));
            this.logoutToolStripMenuItem.Size = new System.Drawing.Size(194, 22);
            this.logoutToolStripMenuItem.Text = "&Logout";
            this.logoutToolStripMenuItem.Click += new System.EventHandler(this.logoutToolStripMenuItem_Click);
            // 
            // exitToolStripMenuItem1
            // 
            this.exitToolStripMenuItem1.Name = "exitToolStripMenuItem1";
            this.exitToolStripMenuItem1.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.X | System.Windows.Forms.Keys.Alt)));
            this.exitToolStripMenuItem1.Size = new System.Drawing.Size(194, 22);
            this.exitToolStripMenuItem1.Text = "E&xit";
            this.exitToolStripMenuItem1.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // viewToolStripMenuItem
            // 
            this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.composingToolStripMenuItem,
            this.addressingToolStripMenuItem,
            this.resultsToolStripMenuItem});
            this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            this.viewToolStripMenuItem.Size = new System.Drawing.Size(41, 16);
            this.viewToolStripMenuItem.Text = "&View";
            // 
            // composingToolStripMenuItem
            // 
            this.composingToolStripMenuItem.Name = "composingToolStripMenuItem";
            this.composingToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.C | System.Windows.Forms.Keys.Control)
                        | System.Windows.Forms.Keys.Alt)));
            this.composingToolStripMenuItem.Size = new System.Drawing.Size(187, 22);
            this.composingToolStripMenuItem.Text = "&Composing";
            this.composingToolStripMenuItem.Click += new System.EventHandler(this.composingToolStripMenuItem_Click);
            // 
            // addressingToolStripMenuItem
            // 
            this.addressingToolStripMenuItem.Name = "addressingToolStripMenuItem";
            this.addressingToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.A | System.Windows.Forms.Keys.Control)
                        | System.Windows.Forms.Keys.Alt)));
            this.addressingToolStripMenuItem.Size = new System.Drawing.Size(187, 22);
            this.addressingToolStripMenuItem.Text = "Addressing";
            this.addressingToolStripMenuItem.Click += new System.EventHandler(this.addressingToolStripMenuItem_Click);
            // 
            // resultsToolStripMenuItem
            // 
            this.resultsToolStripMenuItem.Name = "resultsToolStripMenuItem";
            this.resultsToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.R | System.Windows.Forms.Keys.Control)
                        | System.Windows.Forms.Keys.Alt)));
            this.resultsToolStripMenuItem.Size = new System.Drawing.Size(187, 22);
            this.resultsToolStripMenuItem.Text = "&Results";
            this.resultsToolStripMenuItem.Click += new System.EventHandler(this.resultsToolStripMenuItem_Click);
            // 
            // recipientToolStripMenuItem
            // 
            this.recipientToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addSingleToolStripMenuItem,
            this.addGroupToolStripMenuItem,
            this.resetListToolStripMenuItem});
            this.recipientToolStripMenuItem.Name = "recipientToolStripMenuItem";
            this.recipientToolStripMenuItem.Size = new System.Drawing.Size(68, 16);
            this.recipientToolStripMenuItem.Text = "&Recipients";
            this.recipientToolStripMenuItem.Visible = false;
            // 
            // addSingleToolStripMenuItem
            // 
            this.addSingleToolStripMenuItem.Name = "addSingleToolStripMenuItem";
            this.addSingleToolStripMenuItem.Size = new System.Drawing.Size(125, 22);
            this.addSingleToolStripMenuItem.Text = "Add &Single";
            this.addSingleToolStripMenuItem.Visible = false;
            this.addSingleToolStripMenuItem.Click += new System.EventHandler(this.addSingleToolStripMenuItem_Click);
            // 
            // addGroupToolStripMenuItem
            // 
            this.addGroupToolStripMenuItem.Name = "addGroupToolStripMenuItem";
            this.addGroupToolStripMenuItem.Size = new System.Drawing.Size(125, 22);
            this.addGroupToolStripMenuItem.Text = "Add &Group";
            this.addGroupToolStripMenuItem.Visible = false;
            // 
            // resetListToolStripMenuItem
            // 
            this.resetListToolStripMenuItem.Name = "resetListToolStripMenuItem";
            this.resetListToolStripMenuItem.Size = new System.Drawing.Size(125, 22);
            this.resetListToolStripMenuItem.Text = "&Reset list";
            this.resetListToolStripMenuItem.Click += new System.EventHandler(this.resetListToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.logStatusToolStripMenuItem,
            this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(40, 16);
            this.helpToolStripMenuItem.Text = "&Help";
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.aboutToolStripMenuItem.Text = "&About";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // ssMain
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.ssMain, 3);
            this.ssMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sslMain,
            this.spbMain});
            this.ssMain.Location = new System.Drawing.Point(0, 519);
            this.ssMain.Name = "ssMain";
            this.ssMain.Size = new System.Drawing.Size(829, 20);
            this.ssMain.SizingGrip = false;
            this.ssMain.TabIndex = 1;
            this.ssMain.Text = "statusStrip1";
            // 
            // sslMain
            // 
            this.sslMain.Name = "sslMain";
            this.sslMain.Size = new System.Drawing.Size(0, 15);
            // 
            // spbMain
            // 
            this.spbMain.Name = "spbMain";
            this.spbMain.Size = new System.Drawing.Size(100, 14);
            this.spbMain.Visible = false;
            // 
            // tcMain
            // 
            this.tcMain.Controls.Add(this.tpComposing);
            this.tcMain.Controls.Add(this.tpAddressing);
            this.tcMain.Controls.Add(this.tpResults);
            this.tcMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tcMain.Location = new System.Drawing.Point(3, 23);
            this.tcMain.Name = "tcMain";
            this.tcMain.SelectedIndex = 0;
            this.tcMain.Size = new System.Drawing.Size(823, 493);
            this.tcMain.TabIndex = 2;
            // 
            // tpComposing
            // 
            this.tpComposing.Controls.Add(this.wbCommunicator);
            this.tpComposing.Location = new System.Drawing.Point(4, 22);
            this.tpComposing.Name = "tpComposing";
            this.tpComposing.Padding = new System.Windows.Forms.Padding(3);
            this.tpComposing.Size = new System.Drawing.Size(815, 467);
            this.tpComposing.TabIndex = 0;
            this.tpComposing.Text = "Composing";
            this.tpComposing.UseVisualStyleBackColor = true;
            // 
            // wbCommunicator
            // 
            this.wbCommunicator.AllowWebBrowserDrop = false;
            this.wbCommunicator.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wbCommunicator.Location = new System.Drawing.Point(3, 3);
            this.wbCommunicator.MinimumSize = new System.Drawing.Size(20, 20);
            this.wbCommunicator.Name = "wbCommunicator";
            this.wbCommunicator.ScrollBarsEnabled = false;
            this.wbCommunicator.Size = new System.Drawing.Size(809, 461);
            this.wbCommunicator.TabIndex = 0;
            this.wbCommunicator.WebBrowserShortcutsEnabled = false;
            // 
            // tpAddressing
            // 
            this.tpAddressing.Controls.Add(this.dgvRecipients);
            this.tpAddressing.Location = new System.Drawing.Point(4, 22);
            this.tpAddressing.Name = "tpAddressing";
            this.tpAddressing.Padding = new System.Windows.Forms.Padding(3);
            this.tpAddressing.Size = new System.Drawing.Size(815, 467);
            this.tpAddressing.TabIndex = 1;
            this.tpAddressing.Text = "Addressing";
            this.tpAddressing.UseVisualStyleBackColor = true;
            // 
            // dgvRecipients
            // 
            this.dgvRecipients.AllowUserToAddRows = false;
            this.dgvRecipients.AllowUserToDeleteRows = false;
            this.dgvRecipients.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dgvRecipients.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvRecipients.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvRecipients.Location = new System.Drawing.Point(3, 3);
            this.dgvRecipients.Name = "dgvRecipients";
            this.dgvRecipients.ReadOnly = true;
            this.dgvRecipients.RowHeadersVisible = false;
            this.dgvRecipients.Size = new System.Drawing.Size(830, 530);
            this.dgvRecipients.TabIndex = 0;
            // 
            // tpResults
            // 
            this.tpResults.Controls.Add(this.dgvResults);
            this.tpResults.Location = new System.Drawing.Point(4, 22);
            this.tpResults.Name = "tpResults";
            this.tpResults.Size = new System.Drawing.Size(815, 467);
            this.tpResults.TabIndex = 3;
            this.tpResults.Text = "Results";
            this.tpResults.UseVisualStyleBackColor = true;
            // 
            // dgvResults
            // 
            this.dgvResults.AllowUserToAddRows = false;
            this.dgvResults.AllowUserToDeleteRows = false;
            this.dgvResults.BackgroundColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.dgvResults.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvResults.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvResults.Location = new System.Drawing.Point(0, 0);
            this.dgvResults.Name = "dgvResults";
            this.dgvResults.ReadOnly = true;
            this.dgvResults.RowHeadersVisible = false;
            this.dgvResults.Size = new System.Drawing.Size(836, 536);
            this.dgvResults.TabIndex = 0;
            // 
            // logStatusToolStripMenuItem
            // 
            this.logStatusToolStripMenuItem.Name = "logStatusToolStripMenuItem";
            this.logStatusToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.logStatusToolStripMenuItem.Text = "&Log Status";
            this.logStatusToolStripMenuItem.Click += new System.EventHandler(this.logStatusToolStripMenuItem_Click);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(829, 539);
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.MaximizeBox = false;
            this.Name = "frmMain";
            this.Text = "IMAlertsStudio for Lync";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmMain_FormClosed);
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ssMain.ResumeLayout(false);
            this.ssMain.PerformLayout();
            this.tcMain.ResumeLayout(false);
            this.tpComposing.ResumeLayout(false);
            this.tpAddressing.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvRecipients)).EndInit();
            this.tpResults.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvResults)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
        #region ctor, things, logging
        /// <summary>
        /// Sends every message from this form to CTrace under the class name "frmMain". Any failure
        /// inside logging is swallowed so that a logging error never breaks a UI handler.
        /// </summary>
        private static void vLog(CTrace.eType iType, string strFunction, string strDescription)
        {
            try
            {
                CTrace.vLogMaster(iType, "frmMain", strFunction, strDescription);
            }
            catch
            {
                ; //
            }
        }
        /// <summary>
        /// Lets outside callers run a menu action as if its item had been clicked, passing null
        /// sender and args. Only logon, logout and addFrom are handled, and every other eDo value
        /// falls through and does nothing. Exceptions are logged, not rethrown.
        /// </summary>
        public void vDo( eDo iDo )
        {
            try
            {
                switch (iDo)
                {
                    case eDo.logon:
                        { this.logonToolStripMenuItem_Click(null, null ); } break;
                    case eDo.logout:
                        { this.logoutToolStripMenuItem_Click(null, null); } break;
                    case eDo.addFrom:
                        { this.manageCandidatesToolStripMenuItem_Click( null, null ); } break;

                }   //  switch.
            }
            catch( Exception ex )
            {
                vLog(CTrace.eType.Exception, "vDo", "Exception. " + ex);
            }
        }
        public frmMain()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// Shows the About box modally.
        /// </summary>
        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            abAbout objAbout = new abAbout();
            objAbout.ShowDialog();

        }
        /// <summary>
        /// Exit from the menu and closing the window both go through vExit, which runs its shutdown
        /// only once.
        /// </summary>
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
                this.vExit();
        }
        private void frmMain_FormClosed(object sender, FormClosedEventArgs e)
        {
                this.vExit();
        }
        /// <summary>
        /// Starts a logon. It locks the recipients menu, the Logon item and the tabs while the
        /// progress bar shows, and loads the chosen sender's user name and domain from dtSenders.
        /// Then vLogon runs on a new thread.
        /// </summary>
        private void logonToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                this.recipientToolStripMenuItem.Enabled = false;
                this.logonToolStripMenuItem.Enabled = false;
                this.tcMain.Enabled = false;
                this.spbMain.Visible = true;

                // The sender URI is taken from the Select From form's current value, so a sender
                // must already be selected there.
                CGlobal._strSenderUri = (string)CGlobal.objFrmSelectFrom.txtSender.SelectedValue;
                vLog(CTrace.eType.Information, "logonToolStripMenuItem_Click", "Sender Uri: " + CGlobal._strSenderUri);
                // Single quotes are doubled for the DataTable filter expression; for example a'b
                // becomes a''b, and the filter reads Uri='a''b'.
                string strUriLiteral = (CGlobal._strSenderUri ?? "").Replace("'", "''");
                // Select returns an empty array when no sender row has this URI. Then [0] throws,
                // the catch logs it and gives back what was disabled, and the logon thread is
                // never started.
                DataRow dr = CGlobal.dtSenders.Select("Uri='" + strUriLiteral + "'")[0];

                CGlobal._strUserName = dr["UserName"].ToString();
                CGlobal._strUserDomain = dr["UserDomain"].ToString();

                // Each click from the menu starts a fresh retry budget for vLogonCompleted.
                this.iLogonTry = 0;
                this.tLogon = new System.Threading.Thread(this.vLogon);
                this.tLogon.Start();
            }
            catch( Exception ex )
            {
                vLog(CTrace.eType.Exception, "logonToolStripMenuItem_Click", "Exception. " + ex);
                this.recipientToolStripMenuItem.Enabled = true;
                this.logonToolStripMenuItem.Enabled = true;
                this.tcMain.Enabled = true;
                this.spbMain.Visible = false;
            }
        }
        /// <summary>
        /// Shows the sign-out confirmation dialog owned by this form and returns its result. Cancel
        /// is returned if the dialog throws.
        /// </summary>
        public DialogResult ShowSignoutConfirmation()
        {
            try
            {
                frmConfirmSignOut frmSignOut = new frmConfirmSignOut();
                return frmSignOut.ShowDialog(this);
            }
            catch ( Exception ex )
            {
                vLog(CTrace.eType.Exception, "frmMain_Load", "Exception. " + ex);
            }

            return DialogResult.Cancel;
        }
        /// <summary>
        /// Runs on the form's thread after each vLogon attempt. On success it turns on Logout and
        /// Send and keeps Logon off. On failure Logon is turned back on and a retry may start.
        /// </summary>
        private void vLogonCompleted(bool bSuccess, int hrLogonResult)
        {
            try
            {
                if (bSuccess)
                {
                    // tcMain, disabled when logon starts, is re-enabled here only on success.
                    this.tcMain.Enabled = true;
                    this.logonToolStripMenuItem.Enabled = false;
                    this.logoutToolStripMenuItem.Enabled = true;
                    this.sendMessageToolStripMenuItem.Enabled = true;
                }
                else
                {
                    this.logonToolStripMenuItem.Enabled = true;

                    // -1 means the user canceled sign-in, which is never retried. Other codes
                    // increment iLogonTry: after the first failure it is 1, below 2, so vLogon
                    // runs again; after a second failure it is 2 and retries stop.
                    if (hrLogonResult != -1 )
                    {
                        this.iLogonTry++;
                        if (this.iLogonTry < 2)
                        {
                            this.tLogon = new System.Threading.Thread(this.vLogon);
                            this.tLogon.Start();
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                vLog(CTrace.eType.Exception, "vLogonCompleted", "Exception. " + ex);
            }
        }

        /// <summary>
        /// Runs on the form's thread through Invoke from vLogon. It shows the status text and moves
        /// the progress bar, and Refresh repaints at once while the worker keeps going.
        /// </summary>
        private void vLogonProgress(string strStatus, int iValue, int iMax)
        {
            try
            {
                this.sslMain.Text = strStatus;
                this.spbMain.Value = iValue;
                this.spbMain.Maximum = iMax;

                this.Refresh();

            } catch ( Exception ex )
            {
                vLog(CTrace.eType.Exception, "vLogonProgress", "Exception. " + ex);
            }
        }

        /// <summary>
        /// Puts the URI into the shared logon form, shows it modally over this window and returns
        /// the typed password and the save-password checkbox. The values are read whatever the
        /// dialog result is, so callers must check dr.
        /// </summary>
        public void vShowLogonDialog(string strUserUri, out DialogResult dr, out string strData, out bool bSave)
        {
            CGlobal.objFrmLogon.txtUri.Text = strUserUri;
            dr = CGlobal.objFrmLogon.ShowDialog(this);
            strData = CGlobal.objFrmLogon.txtPassword.Text;
            bSave = CGlobal.objFrmLogon.optSavePassword.Checked;
        }
        /// <summary>
        /// Worker-thread logon, reached only through Invoke for the UI. hr ends as 0 on success, -1
        /// when hrInit reports a cancel, hrInit's own nonzero code on other init failures, 601 when
        /// hrSignIn fails, or 500 when an exception is thrown while hr is still 0.
        /// </summary>
        private void vLogon()
        {
            int hr = 0;
            string strResult = "Unknown";

            try
            {
                this.Invoke(new ___LogonProgress(vLogonProgress), "About to init.", 1, 100);

                // The CLync object is created once and kept across retries and later logons; only
                // hrInit runs again each time.
                if (CGlobal._objLync == null)
                {
                    CGlobal._objLync = new CLync();
                }
                    hr = CGlobal._objLync.hrInit(this);

                    // The throws below jump to the catch while hr keeps its nonzero value, so
                    // vLogonCompleted gets the real code and can tell a cancel from a failure.
                    if (hr == -1)
                    {
                        strResult = "User canceled signin.";
                        throw new Exception("User canceled signin.");
                    }
                    else if (hr != 0)
                    {
                        strResult = "Failed to init.";
                        throw new Exception("Failed logon. Outcome: " + hr);
                    }

                    vLog(CTrace.eType.Information, "vLogon", "     Sender Uri: " + CGlobal._strSenderUri);
                    vLog(CTrace.eType.Information, "vLogon", "Sender UserName: " + CGlobal._strUserName);
                    vLog(CTrace.eType.Information, "vLogon", "  Sender Domain: " + CGlobal._strUserDomain);

                    this.Invoke(new ___LogonProgress(vLogonProgress), "About to logon.", 50, 100);

                    // Signs in with the globals set by the Logon or Select From handlers; null is
                    // passed as the last argument.
                    hr = CGlobal._objLync.hrSignIn(CGlobal._strSenderUri  , CGlobal._strUserName, CGlobal._strUserDomain, null);

                    if (hr == 0)
                    {
                        strResult = "Logon completed.";
                    }
                    else
                    {
                        hr = 601;
                        strResult = "Failed to logon.";
                    }

            }
            catch (Exception ex)
            {
                // An exception while hr is still 0 would otherwise look like success, so it is
                // forced to 500.
                if (hr == 0)
                {
                    hr = 500;
                }
                vLog(CTrace.eType.Exception, "vLogon", "Exception. " + ex);

            }

            // The final result text is always logged and shown at 100/100, whatever the outcome,
            // before the completion callback.
            vLog(CTrace.eType.Failure, "vLogon", strResult);
            this.Invoke(new ___LogonProgress(vLogonProgress), strResult, 100, 100);

            if (hr == 0)
            {
                this.Invoke(new ___LogonCompleted(vLogonCompleted), true, 0);
            }
            else
            {
                this.Invoke(new ___LogonCompleted(vLogonCompleted), false, hr);
            }

        }
        /// <summary>
        /// Collects everything the send needs on the form's thread: script results from the browser
        /// page, the recipients table, subject and priority. It builds a fresh results table bound
        /// to the results grid and starts vSendMessage on a new thread. The Action menu stays
        /// disabled until vSendCompleted runs.
        /// </summary>
        private void sendMessageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                this.actionToolStripMenuItem.Enabled = false;
                // GetSender is a script function in the composing page; its result here goes only
                // to the log.
                int i = Convert.ToInt32(this.wbCommunicator.Document.InvokeScript("GetSender"));
                vLog(CTrace.eType.Exception, "sendMessageToolStripMenuItem_Click", "Sender: " + i);

                // The editor's HTML is stored once in CGlobal, and every recipient gets this same
                // body.
                CGlobal._strHtmlMessage = this.wbCommunicator.Document.InvokeScript("GetEditorContents").ToString();

                // The "as" cast gives null if the grid is bound to something other than a
                // DataTable.
                CGlobal.dtRecipients = this.dgvRecipients.DataSource as DataTable;

                this.tcMain.SelectedTab = this.tpResults;

                DataTable dt = new DataTable();

                // The column order here is the order vSendMessage passes values to Rows.Add, so
                // the two must change together.
                dt.Columns.Add(new DataColumn("DN", typeof(string)));
                dt.Columns.Add(new DataColumn("Uri", typeof(string)));
                dt.Columns.Add(new DataColumn("SamAccountName", typeof(string)));
                dt.Columns.Add(new DataColumn("DisplayName", typeof(string)));
                dt.Columns.Add(new DataColumn("Outcome", typeof(uint)));
                dt.Columns.Add(new DataColumn("Outcome Description", typeof(string)));

                this.dgvResults.DataSource = dt;

                CGlobal.dtOutcome = dt;

                // Only the Urgent item changes the priority, to 2. With Normal, Non-Urgent, or
                // nothing checked, 0 is sent.
                CGlobal._iPri = 0; //  Normal.
                if ( this.urgentToolStripMenuItem.Checked )
                {
                    CGlobal._iPri = 2; //  Urgent.
                }

                CGlobal._strSubjectLine = CGlobal.objFrmSubjectLine.txtSubjectLine.Text;
                // The bar is reset to 0 of 100 here; vSendMessageProgress then sets its range to
                // the recipient count.
                this.spbMain.Value = 0;
                this.spbMain.Maximum = 100;
                this.spbMain.Visible = true;

                // The loop runs off the UI thread.
                System.Threading.Thread t = new System.Threading.Thread( this.vSendMessage );
                t.Start();

            }
            catch ( Exception ex )
            {
                vLog(CTrace.eType.Exception, "sendMessageToolStripMenuItem_Click", "Exception. " + ex);
                this.actionToolStripMenuItem.Enabled = true;

            }
        }
        /// <summary>
        /// Sends the alert to each recipient row in order on a worker thread, one conversation at a
        /// time: start, send, end. hr keeps the last recipient's code, and a failure for one
        /// recipient becomes 500 for that row only, so the loop goes on.
        /// </summary>
        private void vSendMessage()
        {
            uint hr = 0;
            try
            {
                // With no rows to send to, the user is warned on the form's thread and the method
                // returns; the finally block still re-enables the menu.
                if (this.dgvRecipients.Rows.Count == 0)
                {
                    this.Invoke((MethodInvoker)delegate
                    {
                        MessageBox.Show(this, "Select Action then Add Recipients", this.Text + " - Recipients Missing.", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    });
                    return;
                }
                int iMax = CGlobal.dtRecipients.Rows.Count;
                int i = 0;
                foreach (DataRow dr in CGlobal.dtRecipients.Rows)
                {
                    i++;
                    string strRecipient = dr["Uri"].ToString();
                    // The check ignores case. A URI without the prefix gets "sip:" added, and one
                    // starting with "SIP:" is left as it is.
                    if (!strRecipient.StartsWith("sip:", StringComparison.OrdinalIgnoreCase))
                    {
                        strRecipient = "sip:" + strRecipient;
                    }
                    // Progress is 1-based: with 10 recipients the first update is 1 of 10 and the
                    // last is 10 of 10.
                    this.Invoke(new ___SendMessageProgress(vSendMessageProgress), "Sending " + strRecipient, i , iMax );
                    try
                    {
                        // Each recipient gets a new conversation that is ended right after its one
                        // message.
                        CConversation objIM = CGlobal._objLync.StartIMConversation(strRecipient, CGlobal._strSubjectLine, CGlobal._iPri );
                        hr = objIM.hrSendMessage(CGlobal._strHtmlMessage);
                        objIM.End();

                    } catch ( Exception )
                    {
                        hr = 500;
                    }

                    // Values must follow the column order built in
                    // sendMessageToolStripMenuItem_Click. The description comes from
                    // CLync.strError for the same hr. The table is bound to the results grid, so
                    // the row is added on the form's thread.
                    this.Invoke((MethodInvoker)delegate
                    {
                        CGlobal.dtOutcome.Rows.Add(
                            dr["DN"].ToString(),
                            dr["Uri"].ToString(),
                            dr["SamAccountName"].ToString(),
                            dr["DisplayName"].ToString(),
                            hr,
                            CLync.strError(hr));
                    });
                }

            } catch ( Exception ex )
            {
                hr = 500;
                vLog(CTrace.eType.Exception, "vSendMessage", "Exception. " + ex);

            }
            finally
            {
                // Every way out, a missing recipient list or an exception too, gives the Action
                // menu back.
                this.Invoke( new ___SendMessageCompleted( vSendCompleted ) );
            }

        }
        /// <summary>
        /// Shows "i/max status" in the status label; for example the third of 10 reads "3/10
        /// Sending sip:…". The bar is moved to the same position.
        /// </summary>
        private void vSendMessageProgress(string strStatus, int iValue, int iMax)
        {
            try
            {
                this.sslMain.Text = iValue + "/" + iMax + " " + strStatus;
                this.spbMain.Value = iValue;
                this.spbMain.Maximum = iMax;

                this.Refresh();

            } catch ( Exception ex )
            {
                vLog(CTrace.eType.Exception, "vSendMessageProgress", "Exception. " + ex);
            }
        }

        /// <summary>
        /// Runs on the form's thread once sending ends. It gives back the Action menu, fills the
        /// bar, and sizes the result columns, with the first and last columns set to fill at
        /// weights 5 and 10.
        /// </summary>
        private void vSendCompleted()
        {
            try
            {
                this.actionToolStripMenuItem.Enabled = true;
                // Value is set to 0 before Maximum, so the final Value of 100 is inside the range
                // whatever the previous maximum was.
                spbMain.Value = 0;
                spbMain.Maximum = 100;
                spbMain.Value = 100;
                sslMain.Text = "Send alert completed";

                this.dgvResults.Columns[0].FillWeight = 5;
                this.dgvResults.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

                this.dgvResults.Columns[this.dgvResults.Columns.Count - 1].FillWeight = 10.0F;
                this.dgvResults.Columns[this.dgvResults.Columns.Count - 1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                // The fill settings are applied again after AutoResizeColumns, so the first and
                // last columns keep their fill mode and weights after the auto-size pass.
                dgvResults.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);

                this.dgvResults.Columns[this.dgvResults.Columns.Count - 1].FillWeight = 10.0F;
                this.dgvResults.Columns[this.dgvResults.Columns.Count - 1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

                this.dgvResults.Columns[0].FillWeight = 5;
                this.dgvResults.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            }
            catch (Exception ex)
            {
                vLog(CTrace.eType.Exception, "vSendCompleted", "Exception. " + ex);
            }
        }

        /// <summary>
        /// Registers this form in CGlobal.objFrmMain before anything else reads it, then resets
        /// everything for a new alert. When CTesting.bTesting is set, CTesting.vTest runs on its
        /// own STA thread.
        /// </summary>
        private void frmMain_Load(object sender, EventArgs e)
        {
            try
            {
                CGlobal.objFrmMain = this;
                vNewAlert();

                if ( CTesting.bTesting )
                {
                    System.Threading.Thread t = new System.Threading.Thread( CTesting.vTest );
                    t.SetApartmentState(System.Threading.ApartmentState.STA);
                    t.Start();
                }

                // Shows whole days left before a fixed cutoff when more than 2 remain. Otherwise
                // it shows hours to one decimal; for example 1.5 days left shows "36.0 hours".
                double d = (new DateTime(2011, 12, 1) - DateTime.Now).TotalDays;
                if (d > 2)
                {
                    this.sslMain.Text = "Beta will expire in " + d.ToString("N0") + " days.";
                }
                else
                {
                    double dHours = (new DateTime(2011, 12, 1) - DateTime.Now).TotalHours;
                    this.sslMain.Text = "Beta will expire in " + dHours.ToString("N1") + " hours.";
                }

            } catch ( Exception ex )
            {
                vLog(CTrace.eType.Exception, "frmMain_Load", "Exception. " + ex);
            }
        }

        /// <summary>
        /// Resets everything for a new alert: subject, sender selection, priority, the sender
        /// globals, an empty results table and a new recipients table. It then reloads the
        /// composing page and rebuilds the sender list, either from a saved Senders.xml or from the
        /// current account's directory entry. Any failure is logged and stops the remaining steps.
        /// </summary>
        private void vNewAlert()
        {
            try
            {
                CGlobal.objFrmSubjectLine._strSubjectLine = null;
                CGlobal.objFrmSelectFrom.txtSender.SelectedValue = null;
                this.normalToolStripMenuItem.Checked = true;
                this.urgentToolStripMenuItem.Checked = false;

                CGlobal._strSenderUri = null;
                CGlobal._strUserName = null;
                CGlobal._strUserDomain = null;

                // Same six columns as the results table built by
                // sendMessageToolStripMenuItem_Click.
                DataTable dt = new DataTable();
                dt.Columns.Add(new DataColumn("DN", typeof(string)));
                dt.Columns.Add(new DataColumn("Uri", typeof(string)));
                dt.Columns.Add(new DataColumn("SamAccountName", typeof(string)));
                dt.Columns.Add(new DataColumn("DisplayName", typeof(string)));
                dt.Columns.Add(new DataColumn("Outcome", typeof(uint)));
                dt.Columns.Add(new DataColumn("Outcome Description", typeof(string)));
                this.dgvResults.DataSource = dt ;

                dgvResults.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
                this.dgvResults.Columns[this.dgvResults.Columns.Count - 1].FillWeight = 10.0F;
                this.dgvResults.Columns[this.dgvResults.Columns.Count - 1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

                CRecipients lkp = new CRecipients();
                this.dgvRecipients.DataSource =  lkp.GetRecipientsTable();

                this.dgvRecipients.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
                this.dgvRecipients.Columns[this.dgvRecipients.Columns.Count - 1].FillWeight = 10.0F;
                this.dgvRecipients.Columns[this.dgvRecipients.Columns.Count - 1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

                string strUri = "File://";
                string strDir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                // On one named machine the page is loaded from a fixed folder instead of the
                // assembly's folder.
                if ( Environment.MachineName == "DEV-HOST-01" )
                {
                    strDir = @"C:\dev\ShadowBuddy\IMAlertsStudio";
                }
                strUri += strDir;
                strUri += @"\html\Main.html";
                vLog(CTrace.eType.Information, "vNewAlert", "ComposeUri: " + strUri);
                this.wbCommunicator.Navigate(strUri);
                // The page must finish loading before the script calls below. The loop keeps
                // messages flowing with DoEvents and checks again about once a second.
                while (wbCommunicator.ReadyState != WebBrowserReadyState.Complete)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(1000);
                }

                System.Text.StringBuilder sb = new System.Text.StringBuilder();

                string strSenderXmlFname = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\Contoso Labs\IMAlertsStudio\Senders.xml";
                if (File.Exists(strSenderXmlFname))
                {
                    CGlobal.dtSenders = new DataTable();
                    CGlobal.dtSenders.Columns.Add(new DataColumn("DisplayName", typeof(string)));
                    CGlobal.dtSenders.Columns.Add(new DataColumn("Uri", typeof(string)));
                    CGlobal.dtSenders.Columns.Add(new DataColumn("UserName", typeof(string)));
                    CGlobal.dtSenders.Columns.Add(new DataColumn("UserDomain", typeof(string)));
                    // The table name and columns are set before ReadXml so the file's rows load
                    // onto this four-column schema.
                    CGlobal.dtSenders.TableName = "GARVIRIO-IMAlertsStudio-Senders";
                    CGlobal.dtSenders.ReadXml(strSenderXmlFname);

                    CGlobal.aSenders = new List<CSender>();
                    foreach (DataRow dr in CGlobal.dtSenders.Rows)
                    {
                        CSender s = new CSender();
                        s._strUri = dr["Uri"].ToString();
                        s._strDisplayName = dr["DisplayName"].ToString();
                        // Each saved sender becomes a CSender with a credential built from the
                        // user name and domain and an empty password.
                        s._nc = new System.Net.NetworkCredential(dr["UserName"].ToString(), "", dr["UserDomain"].ToString());

                        CGlobal.aSenders.Add(s);

                        // Each name is added with a leading tab; Substring(1) later drops the
                        // first one, for example "\tA\tB" becomes "A\tB".
                        sb.Append(String.Format("\t{0}", s._strDisplayName));
                    }
                }
                else
                {
                    string strDisplayName;
                    string strSenderUri;
                    string strUserName;
                    string strUserDomain;

                    CActiveDirectory.GetSelf(out strDisplayName, out strSenderUri, out strUserName, out strUserDomain);
                    // A null URI from the directory lookup means the current account has no
                    // default sender, so the user has to define one.
                    if (strSenderUri != null)
                    {
                        //  Initialise From/Sender.
                        //
                        CGlobal.dtSenders = new DataTable();
                        CGlobal.dtSenders.Columns.Add(new DataColumn("DisplayName", typeof(string)));
                        CGlobal.dtSenders.Columns.Add(new DataColumn("Uri", typeof(string)));
                        CGlobal.dtSenders.Columns.Add(new DataColumn("UserName", typeof(string)));
                        CGlobal.dtSenders.Columns.Add(new DataColumn("UserDomain", typeof(string)));

                        CGlobal.dtSenders.Rows.Add(strDisplayName, strSenderUri, strUserName, strUserDomain);
                        sb.Append("\t" + strDisplayName);
                    }
                    else
                    {
                        MessageBox.Show(this, "Current account is not enabled for Instant Messaging (AD account does not have a SIP URI). Select an alternative Sender.", this.Text + " - No default sender.", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        CGlobal.objFrmSenders.ShowDialog();
                        // If no sender was defined in the senders form, the application and then
                        // the process are shut down.
                        if (CGlobal.dtSenders == null || CGlobal.dtSenders.Rows.Count == 0)
                        {
                            //  The user didn't define a default sender.
                            //
                            Application.Exit();
                            Environment.Exit(0);
                        }
                        foreach (DataRow dr in CGlobal.dtSenders.Rows)
                        {
                            sb.Append("\t" + dr["DisplayName"].ToString());
                        }

                    }
                }
                // If no sender names were added, the string is empty, Substring(1) throws, and the
                // catch logs it, so the page never gets a candidate list.
                string strSenders = sb.ToString().Substring(1);
                this.wbCommunicator.Document.InvokeScript("SetSenderCandidateList", new object[] { strSenders });
            } catch ( Exception ex)
            {
                vLog(CTrace.eType.Exception, "vNewAlert", "Exception. " + ex);
            }
        }

        /// <summary>
        /// Shutdown work is guarded by the atomic counter. Application.Exit closes the form, which
        /// raises FormClosed and calls vExit again, and that second call finds a count above 1 and
        /// does nothing. The first call turns off UI suppression, offers to restart the client when
        /// CGlobal says it was shut down, and ends the process.
        /// </summary>
        private void vExit()
        {
            int iCount = System.Threading.Interlocked.Increment( ref iExit );
            if (iCount == 1 )
            {
                CLync.vDisableUISuppressionMode();
                if (CGlobal.bLyncWasShutdown)
                {
                    DialogResult dr = MessageBox.Show(this, "Restart the Lync client as " + Environment.NewLine + CGlobal._strInitLyncClientAccountUri, this.Text + " - Restart Client", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (dr == System.Windows.Forms.DialogResult.Yes)
                    {
                        CLync.RestartLyncClient();
                    }
                }

                Application.Exit();
                Environment.Exit(0);
            }

        }

        #endregion 
        private void addSingleToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Loads recipients from a text file with one entry per line, starting a CLookup lookup for
        /// each. The UI thread then blocks on Join until the wait thread reports that all lookups
        /// have finished. A non-null result table becomes the recipients grid, and Logon is
        /// enabled. Canceling the file dialog changes nothing.
        /// </summary>
        private void addMultipleToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                OpenFileDialog fd = new OpenFileDialog();
                fd.Filter = "Text Files |*.txt";
                fd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                fd.Multiselect = false;
                fd.Title = this.Text + " - Open File";
                DialogResult dr = fd.ShowDialog(this);

                if (dr == DialogResult.Cancel)
                {
                    return;
                }
                CLookup lp = new CLookup();
                string[] astrRecipient = System.IO.File.ReadAllLines(fd.FileName);
                foreach (string strRecipient in astrRecipient)
                {
                    // Unlike the send loop, this prefix check is case-sensitive; "sip:a" is looked
                    // up as "a", but "SIP:a" is passed whole.
                    if ( strRecipient.StartsWith( "sip:" ) )
                    {
                        lp.vStartLookup( strRecipient.Substring(4) );
                    }
                    else
                    {
                        lp.vStartLookup( strRecipient );
                    }
                }
                vLog(CTrace.eType.Information, "addMultipleToolStripMenuItem_Click", "About to wait for lookups to finish.");
                System.Threading.Thread t = new System.Threading.Thread(lp.vWaitForLookupsToFinish);
                t.Start();
                t.Join();
                vLog(CTrace.eType.Information, "addMultipleToolStripMenuItem_Click", "Wait for lookups to finish - done.");

                DataTable dt;
                lp.vGetLookupTable( out dt );
                if ( dt != null )
                {
                    this.dgvRecipients.DataSource = dt;
                    this.logonToolStripMenuItem.Enabled = true;
                    this.dgvRecipients.Columns[this.dgvRecipients.Columns.Count - 1].FillWeight = 10.0F;
                    this.dgvRecipients.Columns[this.dgvRecipients.Columns.Count - 1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

                    // Fill weights are set before and after AutoResizeColumns, the same pattern
                    // used for the results grid in vSendCompleted.
                    this.dgvRecipients.Columns[0].FillWeight = 5;
                    this.dgvRecipients.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                    dgvRecipients.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);

                    this.dgvRecipients.Columns[this.dgvRecipients.Columns.Count - 1].FillWeight = 10.0F;
                    this.dgvRecipients.Columns[this.dgvRecipients.Columns.Count - 1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

                    this.dgvRecipients.Columns[0].FillWeight = 5;
                    this.dgvRecipients.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

                    this.sslMain.Text = "Number of recipients: " + this.dgvRecipients.Rows.Count;
                    this.spbMain.Visible = false;

                }
                this.tcMain.SelectedTab = this.tpAddressing;

            }
            catch ( Exception ex )
            {
                vLog(CTrace.eType.Exception, "addMultipleToolStripMenuItem_Click", "Exception. " + ex);
            }

        }

        /// <summary>
        /// Replaces the recipients grid with a new table from CRecipients and sizes its columns,
        /// with the last column filling the rest.
        /// </summary>
        private void resetListToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CRecipients lkp = new CRecipients();
            dgvRecipients.DataSource = lkp.GetRecipientsTable();

            this.dgvRecipients.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
            this.dgvRecipients.Columns[this.dgvRecipients.Columns.Count - 1].FillWeight = 10.0F;
            this.dgvRecipients.Columns[this.dgvRecipients.Columns.Count - 1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        }

        /// <summary>
        /// After the senders dialog closes, the tab-separated display-name list for the composing
        /// page is rebuilt from dtSenders. An empty table makes Substring(1) throw, and the
        /// exception is logged.
        /// </summary>
        private void manageCandidatesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                CGlobal.objFrmSenders.ShowDialog(this);
                System.Text.StringBuilder sb = new System.Text.StringBuilder();

                foreach (DataRow dr in CGlobal.dtSenders.Rows)
                {
                    sb.Append("\t" + dr["DisplayName"].ToString());
                }

                string strSenders = sb.ToString().Substring(1);
                this.wbCommunicator.Document.InvokeScript("SetSenderCandidateList", new object[] { strSenders });

            } catch (Exception ex)
            {
                vLog(CTrace.eType.Exception, "manageCandidatesToolStripMenuItem_Click", "Exception. " + ex);
            }

        }

        /// <summary>
        /// Turns off Logout and Send before signing out and turns Logon back on afterwards. The
        /// code from hrSignOut is not checked.
        /// </summary>
        private void logoutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                this.logoutToolStripMenuItem.Enabled = false;
                this.sendMessageToolStripMenuItem.Enabled = false;
                int hr = CGlobal._objLync.hrSignOut(false, false);
                this.logonToolStripMenuItem.Enabled = true;
                this.sslMain.Text = "Logout completed.";

            } catch ( Exception ex )
            {
                vLog(CTrace.eType.Exception, "logoutToolStripMenuItem_Click", "Exception. " + ex);
            }

        }

        private void viewComposingToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void viewAddressingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.tcMain.SelectedTab = this.tpAddressing;
        }

        private void viewResultsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.tcMain.SelectedTab = this.tpResults;
        }

        /// <summary>
        /// The subject form keeps its text; sendMessageToolStripMenuItem_Click reads it at send
        /// time.
        /// </summary>
        private void subjectLineToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                CGlobal.objFrmSubjectLine.ShowDialog(this);
            }
            catch ( Exception ex)
            {
                vLog(CTrace.eType.Exception, "subjectLineToolStripMenuItem_Click", "Exception. " + ex);
            }

        }

        /// <summary>
        /// These three handlers keep the priority items mutually exclusive. CheckOnClick has
        /// already flipped the clicked item, so checking one clears the other two. Clicking the
        /// checked item only unchecks it, which leaves none checked.
        /// </summary>
        private void urgentToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.urgentToolStripMenuItem.Checked)
                {
                    this.normalToolStripMenuItem.Checked = false;
                    this.nonUrgentToolStripMenuItem.Checked = false;
                }
            }
            catch ( Exception ex )
            {
                vLog(CTrace.eType.Exception, "urgentToolStripMenuItem_Click", "Exception. " + ex);
            }

        }

        private void normalToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.normalToolStripMenuItem.Checked)
                {
                    this.urgentToolStripMenuItem.Checked = false;
                    this.nonUrgentToolStripMenuItem.Checked = false;
                }
            }
            catch (Exception ex)
            {
                vLog(CTrace.eType.Exception, "normalToolStripMenuItem_Click", "Exception. " + ex);
            }

        }

        private void nonUrgentToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.nonUrgentToolStripMenuItem.Checked)
                {
                    this.urgentToolStripMenuItem.Checked = false;
                    this.normalToolStripMenuItem.Checked = false;
                }
            }
            catch (Exception ex)
            {
                vLog(CTrace.eType.Exception, "nonUrgentToolStripMenuItem_Click", "Exception. " + ex);
            }

        }

        private void composingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.tcMain.SelectedTab = this.tpComposing;

        }

        private void addressingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.tcMain.SelectedTab = this.tpAddressing;
        }

        private void resultsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.tcMain.SelectedTab = this.tpResults;
        }

        /// <summary>
        /// Applies a sender chosen in the Select From dialog only on OK with a non-empty value. It
        /// loads that sender's user name and domain into CGlobal, enables Logon and tells the page
        /// which sender is chosen.
        /// </summary>
        private void selectSenderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                DialogResult dr = CGlobal.objFrmSelectFrom.ShowDialog(this);
                if (dr == DialogResult.OK && CGlobal.objFrmSelectFrom.txtSender.SelectedValue != null && CGlobal.objFrmSelectFrom.txtSender.SelectedValue.ToString().Length > 0)
                {
                    try
                    {
                        CGlobal._strSenderUri = (string)CGlobal.objFrmSelectFrom.txtSender.SelectedValue;
                        vLog(CTrace.eType.Information, "selectSenderToolStripMenuItem_Click", "Sender Uri: " + CGlobal._strSenderUri);
                        string strUriLiteral = (CGlobal._strSenderUri ?? "").Replace("'", "''");
                        DataRow drSender = CGlobal.dtSenders.Select("Uri='" + strUriLiteral + "'")[0];
                        CGlobal._strUserName = drSender["UserName"].ToString();
                        CGlobal._strUserDomain = drSender["UserDomain"].ToString();
                        vLog(CTrace.eType.Information, "selectSenderToolStripMenuItem_Click", "     Sender Uri: " + CGlobal._strSenderUri);
                        vLog(CTrace.eType.Information, "selectSenderToolStripMenuItem_Click", "Sender UserName: " + CGlobal._strUserName);
                        vLog(CTrace.eType.Information, "selectSenderToolStripMenuItem_Click", "  Sender Domain: " + CGlobal._strUserDomain);
                        this.logonToolStripMenuItem.Enabled = true;

                        // The row index works as the page's sender index because the candidate
                        // list sent to the page follows the same dtSenders row order.
                        int iRow = CGlobal.dtSenders.Rows.IndexOf(drSender);
                        this.wbCommunicator.Document.InvokeScript("SetSender", new object[] { iRow });
                    }
                    catch (Exception ex)
                    {
                        vLog(CTrace.eType.Exception, "selectSenderToolStripMenuItem_Click", "Failed to set sender." + ex);
                    }
                }
            }
            catch (Exception ex)
            {
                vLog(CTrace.eType.Exception, "selectSenderToolStripMenuItem_Click", "Exception. " + ex);
            }

        }

        /// <summary>
        /// Resets the alert. An enabled Logout item marks an active session, so that session is
        /// signed out and Logout and Send are turned off.
        /// </summary>
        private void newAlertToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                vNewAlert();
                if (this.logoutToolStripMenuItem.Enabled)
                {
                    int hr = CGlobal._objLync.hrSignOut(false, false);
                    this.logoutToolStripMenuItem.Enabled = false;
                    this.sendMessageToolStripMenuItem.Enabled = false;
                }

            } // try.
            catch ( Exception ex )
            {
                vLog(CTrace.eType.Exception, "newAlertToolStripMenuItem_Click", "Exception. " + ex);
            }

        }

        /// <summary>
        /// Writes a system status snapshot to the log through CStatus. If the user agrees, the log
        /// file opens in Notepad, started directly with UseShellExecute off and the log's folder as
        /// the working directory.
        /// </summary>
        private void logStatusToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                CStatus.vLogStatus();
                DialogResult dr = MessageBox.Show(this, "Log file contains details of the status of the system. Open Log file?", "Logging Completed.", MessageBoxButtons.YesNo, MessageBoxIcon.Information);
                if (dr == DialogResult.Yes)
                {
                    System.Diagnostics.ProcessStartInfo _processStartInfo = new System.Diagnostics.ProcessStartInfo();
                    System.Diagnostics.Process _process = new System.Diagnostics.Process();
                    _processStartInfo.Arguments = CTrace.strLogFName;
                    _processStartInfo.FileName = @"notepad.exe";
                    _processStartInfo.WorkingDirectory = Path.GetDirectoryName(CTrace.strLogFName);
                    _process.EnableRaisingEvents = true;
                    _process.StartInfo = _processStartInfo;
                    _process.StartInfo.UseShellExecute = false;
                    _process.Start();
                }
            }
            catch ( Exception ex )
            {
                vLog(CTrace.eType.Exception, "logStatusToolStripMenuItem_Click", "Exception " + ex);
            }

        }
    }
}
