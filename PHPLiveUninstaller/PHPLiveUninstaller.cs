/*
 * A form that is minimized and then hidden, whose Load handler starts MsiExec with the /I switch
 * and a fixed product code, does not wait for it, and then exits the process.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

namespace PHPLiveUninstaller
{
    public class PHPLiveUninstaller : System.Windows.Forms.Form
    {
        private System.ComponentModel.Container components;

        public PHPLiveUninstaller()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

        }

        protected override void Dispose(bool disposing)
        {
            // Managed components are released only on an explicit Dispose call, not from a
            // finalizer.
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.AutoScaleBaseSize = new Size(5, 13);
            this.ClientSize = new Size(184, 110);
            this.Name = "PHPLiveUninstaller";
            this.Text = "PHP Live! Uninstaller";
            this.WindowState = FormWindowState.Minimized;
            this.Load += new EventHandler(this.PHPLiveUninstaller_Load);
        }

        [STAThread]
        static void Main()
        {
            // Runs the message loop, and Load fires when the form is first shown.
            Application.Run(new PHPLiveUninstaller());
        }
        private void PHPLiveUninstaller_Load(object sender, EventArgs e)
        {
            // Hides the form so that no window appears while the installer starts.
            this.Visible = false;
            ProcessStartInfo installerStartInfo = new ProcessStartInfo("MsiExec.exe", "/I{E7629A2B-0F48-44C5-A0BE-8352CAAA4FC4}");

            installerStartInfo.CreateNoWindow = true;
            installerStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            // Returns without waiting, so MsiExec keeps running after this process exits.
            Process.Start(installerStartInfo);
            // Ends the process at once: a form disposed inside its own Load breaks the run loop
            // that is showing it.
            Environment.Exit(0);
        }
    }
}
