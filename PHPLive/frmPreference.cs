/*
 * Edits the shared preferences in a dialog. The constructor copies the single Preference instance
 * into the checkboxes and number boxes. butOK_Click copies them back into that same instance, so
 * every holder of GetInstance sees the change at once, then writes the file and applies the new
 * values to the owning window.
 */
using System;
using System.Windows.Forms;

namespace PHPLive
{
    /// <summary>
    /// The modal settings dialog, filled from the preferences. OK stores and saves them, and
    /// applies the transparency and the idle setting to the main window that owns the dialog.
    /// Cancel changes nothing.
    /// </summary>
    public class frmPreference : System.Windows.Forms.Form
    {
        private System.Windows.Forms.CheckBox cbAutoLogin;
        private System.Windows.Forms.CheckBox cbAutoPopup;
        private System.Windows.Forms.CheckBox cbTaskbarNotifier;
        private System.Windows.Forms.CheckBox cbSystemIdle;
        private System.Windows.Forms.Label labelTransparency;
        private System.Windows.Forms.NumericUpDown nudTransparency;
        private System.Windows.Forms.Label labelIdleDuration;
        private System.Windows.Forms.NumericUpDown nudIdleDuration;
        private System.Windows.Forms.Button butOK;
        private System.Windows.Forms.Button butCancel;

        private Preference preference = Preference.GetInstance();

        public frmPreference()
        {
            InitializeComponent();

            this.cbAutoLogin.Checked = preference.AutoLogin;
            this.cbAutoPopup.Checked = preference.AutoPopup;
            this.cbTaskbarNotifier.Checked = preference.TaskbarNotifier;
            this.cbSystemIdle.Checked = preference.SystemIdle;
            // Stored values must lie in the controls' ranges, 0 to 90 for transparency and 1 to
            // 100 for idle minutes. Otherwise setting Value throws ArgumentOutOfRangeException and
            // the dialog cannot be built.
            this.nudTransparency.Value = preference.Transparency;
            this.nudIdleDuration.Value = preference.IdleDuration;
        }

        private void InitializeComponent()
        {
            this.cbAutoLogin = new System.Windows.Forms.CheckBox();
            this.cbAutoPopup = new System.Windows.Forms.CheckBox();
            this.cbTaskbarNotifier = new System.Windows.Forms.CheckBox();
            this.cbSystemIdle = new System.Windows.Forms.CheckBox();
            this.labelTransparency = new System.Windows.Forms.Label();
            this.nudTransparency = new System.Windows.Forms.NumericUpDown();
            this.labelIdleDuration = new System.Windows.Forms.Label();
            this.nudIdleDuration = new System.Windows.Forms.NumericUpDown();
            this.butOK = new System.Windows.Forms.Button();
            this.butCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // cbAutoLogin
            // 
            this.cbAutoLogin.Location = new System.Drawing.Point(12, 12);
            this.cbAutoLogin.Name = "cbAutoLogin";
            this.cbAutoLogin.Size = new System.Drawing.Size(260, 20);
            this.cbAutoLogin.Text = "Log in to the last URL at start";
            // 
            // cbAutoPopup
            // 
            this.cbAutoPopup.Location = new System.Drawing.Point(12, 36);
            this.cbAutoPopup.Name = "cbAutoPopup";
            this.cbAutoPopup.Size = new System.Drawing.Size(260, 20);
            this.cbAutoPopup.Text = "Pop up the window on a chat request";
            // 
            // cbTaskbarNotifier
            // 
            this.cbTaskbarNotifier.Location = new System.Drawing.Point(12, 60);
            this.cbTaskbarNotifier.Name = "cbTaskbarNotifier";
            this.cbTaskbarNotifier.Size = new System.Drawing.Size(260, 20);
            this.cbTaskbarNotifier.Text = "Show the taskbar notifier";
            // 
            // cbSystemIdle
            // 
            this.cbSystemIdle.Location = new System.Drawing.Point(12, 84);
            this.cbSystemIdle.Name = "cbSystemIdle";
            this.cbSystemIdle.Size = new System.Drawing.Size(260, 20);
            this.cbSystemIdle.Text = "Set status to idle when the system is idle";
            // 
            // labelTransparency
            // 
            this.labelTransparency.Location = new System.Drawing.Point(12, 114);
            this.labelTransparency.Name = "labelTransparency";
            this.labelTransparency.Size = new System.Drawing.Size(180, 20);
            this.labelTransparency.Text = "Transparency (%)";
            // 
            // nudTransparency
            // 
            this.nudTransparency.Location = new System.Drawing.Point(200, 112);
            this.nudTransparency.Maximum = new decimal(90);
            this.nudTransparency.Name = "nudTransparency";
            this.nudTransparency.Size = new System.Drawing.Size(72, 21);
            // 
            // labelIdleDuration
            // 
            this.labelIdleDuration.Location = new System.Drawing.Point(12, 142);
            this.labelIdleDuration.Name = "labelIdleDuration";
            this.labelIdleDuration.Size = new System.Drawing.Size(180, 20);
            this.labelIdleDuration.Text = "Idle after (minutes)";
            // 
            // nudIdleDuration
            // 
            this.nudIdleDuration.Location = new System.Drawing.Point(200, 140);
            this.nudIdleDuration.Minimum = new decimal(1);
            this.nudIdleDuration.Name = "nudIdleDuration";
            this.nudIdleDuration.Size = new System.Drawing.Size(72, 21);
            this.nudIdleDuration.Value = new decimal(1);
            // 
            // butOK
            // 
            this.butOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.butOK.Location = new System.Drawing.Point(116, 176);
            this.butOK.Name = "butOK";
            this.butOK.Size = new System.Drawing.Size(75, 25);
            this.butOK.Text = "OK";
            this.butOK.Click += new System.EventHandler(this.butOK_Click);
            // 
            // butCancel
            // 
            this.butCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.butCancel.Location = new System.Drawing.Point(197, 176);
            this.butCancel.Name = "butCancel";
            this.butCancel.Size = new System.Drawing.Size(75, 25);
            this.butCancel.Text = "Cancel";
            // 
            // frmPreference
            // 
            this.AcceptButton = this.butOK;
            this.CancelButton = this.butCancel;
            this.ClientSize = new System.Drawing.Size(284, 212);
            this.Controls.Add(this.cbAutoLogin);
            this.Controls.Add(this.cbAutoPopup);
            this.Controls.Add(this.cbTaskbarNotifier);
            this.Controls.Add(this.cbSystemIdle);
            this.Controls.Add(this.labelTransparency);
            this.Controls.Add(this.nudTransparency);
            this.Controls.Add(this.labelIdleDuration);
            this.Controls.Add(this.nudIdleDuration);
            this.Controls.Add(this.butOK);
            this.Controls.Add(this.butCancel);
            this.Font = new System.Drawing.Font("Arial", 9F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmPreference";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Settings";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Runs before the dialog closes with OK, since a button with a DialogResult still raises
        /// Click first.
        /// </summary>
        private void butOK_Click(object sender, EventArgs e)
        {
            preference.AutoLogin = this.cbAutoLogin.Checked;
            preference.AutoPopup = this.cbAutoPopup.Checked;
            preference.TaskbarNotifier = this.cbTaskbarNotifier.Checked;
            preference.SystemIdle = this.cbSystemIdle.Checked;
            preference.Transparency = (int)this.nudTransparency.Value;
            preference.IdleDuration = (int)this.nudIdleDuration.Value;
            preference.savePreference();

            // Owner is null unless the dialog was shown with an owner, for example
            // ShowDialog(mainWindow). Without an owner the values are saved but applied to no
            // window here.
            frmPHPLiveMain mainWindow = this.Owner as frmPHPLiveMain;
            if (mainWindow != null)
            {
                mainWindow.SetTransparency(preference.Transparency);
                mainWindow.EnableSystemIdle(preference.SystemIdle);
            }
        }
    }
}
