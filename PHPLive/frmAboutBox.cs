using System;
using System.Reflection;
using System.Windows.Forms;

namespace PHPLive
{
    /// <summary>
    /// The modal about dialog: the program's name and version, taken from the assembly.
    /// </summary>
    public class frmAboutBox : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label labelName;
        private System.Windows.Forms.Button butOK;

        public frmAboutBox()
        {
            InitializeComponent();
            AssemblyName assemblyName = Assembly.GetExecutingAssembly().GetName();
            this.labelName.Text = assemblyName.Name + " version " + assemblyName.Version;
        }

        private void InitializeComponent()
        {
            this.labelName = new System.Windows.Forms.Label();
            this.butOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelName
            // 
            this.labelName.Location = new System.Drawing.Point(12, 16);
            this.labelName.Name = "labelName";
            this.labelName.Size = new System.Drawing.Size(260, 40);
            // 
            // butOK
            // 
            this.butOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.butOK.Location = new System.Drawing.Point(104, 64);
            this.butOK.Name = "butOK";
            this.butOK.Size = new System.Drawing.Size(75, 25);
            this.butOK.Text = "OK";
            // 
            // frmAboutBox
            // 
            this.AcceptButton = this.butOK;
            this.ClientSize = new System.Drawing.Size(284, 100);
            this.Controls.Add(this.labelName);
            this.Controls.Add(this.butOK);
            this.Font = new System.Drawing.Font("Arial", 9F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmAboutBox";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "About";
            this.ResumeLayout(false);
        }
    }
}
