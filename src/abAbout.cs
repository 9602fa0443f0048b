using System;
using System.Reflection;
using System.Windows.Forms;

namespace IMAlertsStudio
{
    /// <summary>
    /// Help > About: product name, version and copyright, read from the assembly's attributes.
    /// </summary>
    public class abAbout : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblProduct;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.Label lblCopyright;
        private System.Windows.Forms.Button btnOK;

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
        /// OK is both the accept and the cancel button, so Enter and Esc both close the box.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblProduct = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.lblCopyright = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblProduct
            // 
            this.lblProduct.Location = new System.Drawing.Point(12, 12);
            this.lblProduct.Name = "lblProduct";
            this.lblProduct.Size = new System.Drawing.Size(300, 17);
            this.lblProduct.TabIndex = 0;
            // 
            // lblVersion
            // 
            this.lblVersion.Location = new System.Drawing.Point(12, 35);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(300, 17);
            this.lblVersion.TabIndex = 1;
            // 
            // lblCopyright
            // 
            this.lblCopyright.Location = new System.Drawing.Point(12, 58);
            this.lblCopyright.Name = "lblCopyright";
            this.lblCopyright.Size = new System.Drawing.Size(300, 17);
            this.lblCopyright.TabIndex = 2;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(237, 86);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // abAbout
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnOK;
            this.ClientSize = new System.Drawing.Size(324, 121);
            this.Controls.Add(this.lblProduct);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.lblCopyright);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "abAbout";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);

        }
        #endregion

        public abAbout()
        {
            this.InitializeComponent();

            Assembly a = Assembly.GetExecutingAssembly();
            // GetCustomAttribute returns null when the attribute is absent, hence the checks
            // below.
            AssemblyProductAttribute objProduct = (AssemblyProductAttribute)Attribute.GetCustomAttribute(a, typeof(AssemblyProductAttribute));
            AssemblyInformationalVersionAttribute objVersion = (AssemblyInformationalVersionAttribute)Attribute.GetCustomAttribute(a, typeof(AssemblyInformationalVersionAttribute));
            AssemblyCopyrightAttribute objCopyright = (AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(a, typeof(AssemblyCopyrightAttribute));

            string strProduct = objProduct != null ? objProduct.Product : a.GetName().Name;
            // The build appends "+<commit>" to the informational version; the box shows the
            // version itself.
            string strVersion = objVersion != null ? objVersion.InformationalVersion.Split('+')[0] : a.GetName().Version.ToString();
            this.Text = "About " + strProduct;
            this.lblProduct.Text = strProduct;
            // With "2.1.0+abc123" the label reads "Version 2.1.0"; a version with no '+' is shown
            // whole.
            this.lblVersion.Text = "Version " + strVersion;
            this.lblCopyright.Text = objCopyright != null ? objCopyright.Copyright : "";
        }
    }
}
