/*
 * Shows fixed help text about the login URL and the tray icon in a dialog that OK or Enter closes.
 */
using System;
using System.Windows.Forms;

namespace PHPLive
{
    /// <summary>
    /// The modal help dialog: which URL to enter and what the tray icon does.
    /// </summary>
    public class frmHelpBox : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label labelHelp;
        private System.Windows.Forms.Button butOK;

        public frmHelpBox()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.labelHelp = new System.Windows.Forms.Label();
            this.butOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelHelp
            // 
            this.labelHelp.Location = new System.Drawing.Point(12, 12);
            this.labelHelp.Name = "labelHelp";
            this.labelHelp.Size = new System.Drawing.Size(360, 120);
            this.labelHelp.Text = "Enter the URL of your PHP Live! system with your setup login, for example http://YourPHPLiveURL/web/SiteSetupLogin, and click Go. The URL must hold \"/web/\".\r\n\r\nMinimize hides the window to the tray; click the tray icon to bring it back. The tray icon shows the number of visitors, and its menu has Close and About.";
            // 
            // butOK
            // 
            this.butOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.butOK.Location = new System.Drawing.Point(154, 140);
            this.butOK.Name = "butOK";
            this.butOK.Size = new System.Drawing.Size(75, 25);
            this.butOK.Text = "OK";
            // 
            // frmHelpBox
            // 
            this.AcceptButton = this.butOK;
            this.ClientSize = new System.Drawing.Size(384, 176);
            this.Controls.Add(this.labelHelp);
            this.Controls.Add(this.butOK);
            this.Font = new System.Drawing.Font("Arial", 9F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmHelpBox";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Help";
            this.ResumeLayout(false);
        }
    }
}
