/*
 * Shows a small always-on-top popup with a title, text, time and picture in the bottom right of
 * the primary screen, and passes its clicks to subscribers. Clicks on the content label, time
 * label, picture and form background all raise ContentClick. The title raises TitleClick, and the
 * close button hides the popup before raising CloseClick. The two click data fields are not read
 * here; subscribers can reach them through the notifier passed as sender.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PHPLive
{
    /// <summary>
    /// A small borderless popup at the bottom right of the screen's working area. It stays on
    /// top, takes no taskbar button and no focus. Clicking the title, the body or the close button
    /// raises TitleClick, ContentClick or CloseClick with the notifier as sender.
    /// </summary>
    public class TaskbarNotifier : System.Windows.Forms.Form
    {
        public object contentClickData = null;
        public object closeClickData = null;

        public event EventHandler TitleClick;
        public event EventHandler ContentClick;
        public event EventHandler CloseClick;

        private System.Windows.Forms.Label titleLabel;
        private System.Windows.Forms.Label contentLabel;
        private System.Windows.Forms.Label timeLabel;
        private System.Windows.Forms.PictureBox pictureBox;
        private System.Windows.Forms.Button closeButton;

        public TaskbarNotifier()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.titleLabel = new System.Windows.Forms.Label();
            this.contentLabel = new System.Windows.Forms.Label();
            this.timeLabel = new System.Windows.Forms.Label();
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.closeButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // titleLabel
            // 
            this.titleLabel.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
            this.titleLabel.Location = new System.Drawing.Point(60, 8);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new System.Drawing.Size(160, 18);
            this.titleLabel.Click += new System.EventHandler(this.titleLabel_Click);
            // 
            // contentLabel
            // 
            this.contentLabel.Location = new System.Drawing.Point(60, 30);
            this.contentLabel.Name = "contentLabel";
            this.contentLabel.Size = new System.Drawing.Size(180, 36);
            this.contentLabel.Click += new System.EventHandler(this.contentLabel_Click);
            // 
            // timeLabel
            // 
            this.timeLabel.Location = new System.Drawing.Point(60, 70);
            this.timeLabel.Name = "timeLabel";
            this.timeLabel.Size = new System.Drawing.Size(180, 18);
            this.timeLabel.Click += new System.EventHandler(this.contentLabel_Click);
            // 
            // pictureBox
            // 
            this.pictureBox.Location = new System.Drawing.Point(8, 8);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new System.Drawing.Size(44, 44);
            this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox.Click += new System.EventHandler(this.contentLabel_Click);
            // 
            // closeButton
            // 
            this.closeButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.closeButton.Location = new System.Drawing.Point(226, 4);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(20, 20);
            this.closeButton.Text = "x";
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // TaskbarNotifier
            // 
            this.BackColor = System.Drawing.SystemColors.Info;
            this.ClientSize = new System.Drawing.Size(250, 96);
            this.Controls.Add(this.titleLabel);
            this.Controls.Add(this.contentLabel);
            this.Controls.Add(this.timeLabel);
            this.Controls.Add(this.pictureBox);
            this.Controls.Add(this.closeButton);
            this.Font = new System.Drawing.Font("Arial", 9F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "TaskbarNotifier";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.TopMost = true;
            this.Click += new System.EventHandler(this.contentLabel_Click);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Returning true keeps Show from taking focus away from the window the user is working in.
        /// </summary>
        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        /// <summary>
        /// Fills the popup, places it at the bottom right of the working area and shows it.
        /// </summary>
        public void Show(string title, string normalTitle, string image, string time)
        {
            this.titleLabel.Text = title;
            this.contentLabel.Text = normalTitle;
            this.timeLabel.Text = time;
            this.pictureBox.ImageLocation = image;

            Rectangle workingArea = Screen.PrimaryScreen.WorkingArea;
            // With no border, the form's size is its 250x96 client area, so a 1920x1040 working
            // area puts the popup at (1670, 944).
            this.Location = new Point(workingArea.Right - this.Width, workingArea.Bottom - this.Height);
            this.Show();
        }

        private void titleLabel_Click(object sender, EventArgs e)
        {
            if (this.TitleClick != null)
            {
                this.TitleClick(this, e);
            }
        }

        private void contentLabel_Click(object sender, EventArgs e)
        {
            if (this.ContentClick != null)
            {
                this.ContentClick(this, e);
            }
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            // The form is hidden rather than closed, so the next Show call can fill and show this
            // same form again.
            this.Hide();
            if (this.CloseClick != null)
            {
                this.CloseClick(this, e);
            }
        }
    }
}
