/*
 * Hosts a web browser for a live chat web site and turns what loads into desktop cues. When a page
 * finishes loading, webBrowser_DocumentComplete picks a path by URL. The requests page is scanned
 * for a popup marker whose fields feed a taskbar notifier and may restore or flash the window. The
 * puller page's counter picks the tray icon, and a close page carrying a close marker closes the
 * form. Clicks on the notifier call back into page scripts through a "name(a,b)" string split into
 * a function name and string arguments. The URL history lives in the combo box: it is read from
 * urlhistory.dat on load and written back on close, along with window size and location kept in
 * Preference.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace PHPLive
{
    public class frmPHPLiveMain : System.Windows.Forms.Form
    {
        #region constants
        private const int maximumNumberOfUri = 10;
        private const string zeroIcon = "zero.ico";
        /// <summary>
        /// Separates the fields inside the popup marker; NotifyTaskbar accepts either three fields
        /// (title, image, time) or five (adding department and operator) between the opening and
        /// closing tags.
        /// </summary>
        private const string delimiter = "<:>";
        private const string beginningOfWinAppPopupTag = "<!-- WinApp_Popup [";
        private const string endOfWinAppPopupTag = "] -->";
        private const string closeWinAppTag = "<!-- close_winapp -->";
        /// <summary>
        /// These keywords are matched with IndexOf &gt; 0, so a keyword counts only when some text
        /// comes before it in the URL.
        /// </summary>
        private const string AdminPageUriKeyword = "admin_requests.php";
        private const string closePageUriKeyword = "index.php?wflag=";
        private const string numberOfVisitorsQueryUriKeyword = "counter=";
        private const string numberOfVisitorsQueryPageUriKeyword = "admin_puller.php";
        private const string AdminJavascriptPageUriKeyword = "admin_consol.php";
        /// <summary>
        /// The page function is called with two strings: ("1", "1") from MakeActiveMode and ("0",
        /// "1") from MakeIdleMode.
        /// </summary>
        private const string statusChangeScript = "update_status";
        private const string statusZero = "0";
        private const string statusOne = "1";
        /// <summary>
        /// Invoked on the request frame with the single argument "1" when the user confirms logout
        /// while closing.
        /// </summary>
        private const string logoutScript = "do_logout";
        private const string logoutArgument = "1";
        #endregion

        #region for controls
        private System.Windows.Forms.WebBrowser webBrowser;
        private System.Windows.Forms.NotifyIcon notifyIcon;
        private System.Windows.Forms.Timer timer;
        private System.Windows.Forms.Timer timerIdle;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button butGo;
        private System.Windows.Forms.ComboBox cbUrl;
        private System.Windows.Forms.ContextMenu contextMenu;
        private System.Windows.Forms.MenuItem miClose;
        private System.Windows.Forms.MenuItem miAbout;
        private System.Windows.Forms.Panel toolPanel;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem menuItemMin;
        private System.Windows.Forms.MenuItem menuItemClose;
        private System.Windows.Forms.MenuItem menuItemClear;
        private System.Windows.Forms.MenuItem menuItem10;
        private System.Windows.Forms.MenuItem menuItemGoTo;
        private System.Windows.Forms.MenuItem menuItemSetting;
        private System.Windows.Forms.MenuItem menuItemHelp;
        private System.Windows.Forms.MenuItem menuItemFile;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.MenuItem menuItem3;
        private System.Windows.Forms.MenuItem menuItem7;
        private System.Windows.Forms.MenuItem menuItem8;
        private System.Windows.Forms.MenuItem menuItemAbout;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        #endregion

        #region import from Win32 DLL
        /// <summary>
        /// A nonzero state inverts the caption and taskbar button once, and 0 returns them to
        /// normal; timer_Tick calls this repeatedly to make a blink.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int FlashWindow(IntPtr _WindowHandler, Int32 _state);
        [DllImport("IdleTrac.dll", EntryPoint = "#2")]
        private static extern bool IdleTrackerInit();
        [DllImport("IdleTrac.dll", EntryPoint = "#3")]
        private static extern void IdleTrackerTerm();
        [DllImport("IdleTrac.dll", EntryPoint = "#1")]
        private static extern int IdleTrackerGetLastTickCount();
        #endregion

        #region member for other property
        /// <summary>
        /// Shared settings object: Load and the handlers read it, and frmPHPLiveMain_Closed writes
        /// size and location back and saves it.
        /// </summary>
        private Preference preference = Preference.GetInstance();
        private TaskbarNotifierManager manager;
        /// <summary>
        /// Each dialog field is non-null only while its modal dialog is showing; the handlers' null
        /// checks stop a second copy from opening.
        /// </summary>
        private frmHelpBox helpDialog = null;
        private frmAboutBox aboutDialog = null;
        private frmPreference preferenceDialog = null;
        #endregion

        #region member var for state control
        /// <summary>
        /// Kept in step by the Activated and Deactivate handlers; RequestChat starts flashing a
        /// normal window only while this is false.
        /// </summary>
        private bool isActivated = false;
        /// <summary>
        /// Set when the browser opens a new window; the next RequestChat on a normal window
        /// consumes it and skips one flash.
        /// </summary>
        private bool isNewWinOpen = false;
        /// <summary>
        /// True once the idle status has been sent to the page; MakeIdleMode and MakeActiveMode use
        /// it so each status is sent only on a change.
        /// </summary>
        private bool isSystemIdle = false;
        #endregion

        #region Constructor
        public frmPHPLiveMain()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // The notifier calls back on title, content and close clicks; the content and close
            // handlers cast the sender to TaskbarNotifier to read its click data.
            manager = new TaskbarNotifierManager(this,
                                        new System.EventHandler(this.TaskbarNotifier_TitleClick),
                                        new System.EventHandler(this.TaskbarNotifier_ContentClick),
                                        new System.EventHandler(this.taskbarNotifier_CloseClick));
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    // The tray icon, both timers and the main menu were created with this
                    // container, so they are disposed here.
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmPHPLiveMain));
            this.webBrowser = new System.Windows.Forms.WebBrowser();
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenu = new System.Windows.Forms.ContextMenu();
            this.miClose = new System.Windows.Forms.MenuItem();
            this.miAbout = new System.Windows.Forms.MenuItem();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.label1 = new System.Windows.Forms.Label();
            this.butGo = new System.Windows.Forms.Button();
            this.mainMenu1 = new System.Windows.Forms.MainMenu(this.components);
            this.menuItemFile = new System.Windows.Forms.MenuItem();
            this.menuItemGoTo = new System.Windows.Forms.MenuItem();
            this.menuItem7 = new System.Windows.Forms.MenuItem();
            this.menuItemMin = new System.Windows.Forms.MenuItem();
            this.menuItem8 = new System.Windows.Forms.MenuItem();
            this.menuItemClose = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuItemSetting = new System.Windows.Forms.MenuItem();
            this.menuItem10 = new System.Windows.Forms.MenuItem();
            this.menuItemClear = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuItemHelp = new System.Windows.Forms.MenuItem();
            this.menuItemAbout = new System.Windows.Forms.MenuItem();
            this.toolPanel = new System.Windows.Forms.Panel();
            this.cbUrl = new System.Windows.Forms.ComboBox();
            this.timerIdle = new System.Windows.Forms.Timer(this.components);
            this.toolPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // webBrowser
            // 
            this.webBrowser.CausesValidation = false;
            this.webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser.Location = new System.Drawing.Point(0, 35);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.Size = new System.Drawing.Size(616, 362);
            this.webBrowser.TabIndex = 0;
            this.webBrowser.TabStop = false;
            this.webBrowser.NewWindow += new System.ComponentModel.CancelEventHandler(webBrowser_NewWindow);
            this.webBrowser.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(webBrowser_DocumentComplete);
            // 
            // notifyIcon
            // 
            this.notifyIcon.ContextMenu = this.contextMenu;
            this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
            this.notifyIcon.Text = "PHP Live!";
            this.notifyIcon.Click += new System.EventHandler(this.notifyIcon_Click);
            this.notifyIcon.DoubleClick += new System.EventHandler(this.notifyIcon_DoubleClick);
            // 
            // contextMenu
            // 
            this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miClose,
            this.miAbout});
            // 
            // miClose
            // 
            this.miClose.Index = 0;
            this.miClose.Text = "Close";
            this.miClose.Click += new System.EventHandler(this.miClose_Click);
            // 
            // miAbout
            // 
            this.miAbout.Index = 1;
            this.miAbout.Text = "About";
            this.miAbout.Click += new System.EventHandler(this.miAbout_Click);
            // 
            // timer
            // 
            this.timer.Interval = 500;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(5, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(88, 18);
            this.label1.TabIndex = 2;
            this.label1.Text = "PHP Live! URL";
            // 
            // butGo
            // 
            this.butGo.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.butGo.Location = new System.Drawing.Point(504, 5);
            this.butGo.Name = "butGo";
            this.butGo.Size = new System.Drawing.Size(71, 25);
            this.butGo.TabIndex = 4;
            this.butGo.Text = "Go";
            this.butGo.Click += new System.EventHandler(this.butGo_Click);
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemFile,
            this.menuItem2,
            this.menuItem3});
            // 
            // menuItemFile
            // 
            this.menuItemFile.Index = 0;
            this.menuItemFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemGoTo,
            this.menuItem7,
            this.menuItemMin,
            this.menuItem8,
            this.menuItemClose});
            this.menuItemFile.Popup += new System.EventHandler(this.menuItemFile_Popup);
            this.menuItemFile.Text = "File";
            // 
            // menuItemGoTo
            // 
            this.menuItemGoTo.Index = 0;
            this.menuItemGoTo.Text = "Go To";
            // 
            // menuItem7
            // 
            this.menuItem7.Index = 1;
            this.menuItem7.Text = "-";
            // 
            // menuItemMin
            // 
            this.menuItemMin.Index = 2;
            this.menuItemMin.Text = "Minimize";
            this.menuItemMin.Click += new System.EventHandler(this.menuItemMin_Click);
            // 
            // menuItem8
            // 
            this.menuItem8.Index = 3;
            this.menuItem8.Text = "-";
            // 
            // menuItemClose
            // 
            this.menuItemClose.Index = 4;
            this.menuItemClose.Text = "Close";
            this.menuItemClose.Click += new System.EventHandler(this.menuItemClose_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 1;
            this.menuItem2.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemSetting,
            this.menuItem10,
            this.menuItemClear});
            this.menuItem2.Text = "Preferences";
            // 
            // menuItemSetting
            // 
            this.menuItemSetting.Index = 0;
            this.menuItemSetting.Text = "Settings";
            this.menuItemSetting.Click += new System.EventHandler(this.menuItemSetting_Click);
            // 
            // menuItem10
            // 
            this.menuItem10.Index = 1;
            this.menuItem10.Text = "-";
            // 
            // menuItemClear
            // 
            this.menuItemClear.Index = 2;
            this.menuItemClear.Text = "Clear History";
            this.menuItemClear.Click += new System.EventHandler(this.menuItemClear_Click);
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 2;
            this.menuItem3.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemHelp,
            this.menuItemAbout});
            this.menuItem3.Text = "Help";
            // 
            // menuItemHelp
            // 
            this.menuItemHelp.Index = 0;
            this.menuItemHelp.Text = "Help";
            this.menuItemHelp.Click += new System.EventHandler(this.menuItemHelp_Click);
            // 
            // menuItemAbout
            // 
            this.menuItemAbout.Index = 1;
            this.menuItemAbout.Text = "About PHP Live! WinApp";
            this.menuItemAbout.Click += new System.EventHandler(this.menuItemAbout_Click);
            // 
            // toolPanel
            // 
            this.toolPanel.Controls.Add(this.cbUrl);
            this.toolPanel.Controls.Add(this.label1);
            this.toolPanel.Controls.Add(this.butGo);
            this.toolPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.toolPanel.Location = new System.Drawing.Point(0, 0);
            this.toolPanel.Name = "toolPanel";
            this.toolPanel.Size = new System.Drawing.Size(616, 35);
            this.toolPanel.TabIndex = 7;
            // 
            // cbUrl
            // 
            this.cbUrl.Location = new System.Drawing.Point(96, 6);
            this.cbUrl.Name = "cbUrl";
            this.cbUrl.Size = new System.Drawing.Size(400, 23);
            this.cbUrl.TabIndex = 7;
            // 
            // timerIdle
            // 
            this.timerIdle.Interval = 5000;
            this.timerIdle.Tick += new System.EventHandler(this.timerIdle_Tick);
            // 
            // frmPHPLiveMain
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.ClientSize = new System.Drawing.Size(616, 397);
            this.Controls.Add(this.webBrowser);
            this.Controls.Add(this.toolPanel);
            this.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Menu = this.mainMenu1;
            this.Name = "frmPHPLiveMain";
            this.Text = "PHP Live!";
            this.Deactivate += new System.EventHandler(this.frmPHPLiveMain_Deactivate);
            this.Load += new System.EventHandler(this.frmPHPLiveMain_Load);
            this.Closed += new System.EventHandler(this.frmPHPLiveMain_Closed);
            this.Activated += new System.EventHandler(this.frmPHPLiveMain_Activated);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frmPHPLiveMain_Closing);
            this.Resize += new System.EventHandler(this.frmPHPLiveMain_Resize);
            this.toolPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        #region Application Entry Point
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main() 
        {
            // Runs the message loop until this form closes; the form saves history and preferences
            // in its Closed handler.
            Application.Run(new frmPHPLiveMain());
        }
        #endregion

        #region event handlers
        private void notifyIcon_Click(object sender, EventArgs e)
        {
            // A single click on the tray icon restores the window just as a double click does.
            this.notifyIcon_DoubleClick(sender, e);
        }

        private void notifyIcon_DoubleClick(object sender, System.EventArgs e)
        {
            // While the modal About box is open, the tray click brings it forward instead of
            // showing the main window behind it.
            if (aboutDialog != null)
            {
                aboutDialog.Activate();
                return;
            }

            // Shows the window before the tray icon is hidden, so the window is visible on screen
            // again before the icon leaves the tray.
            this.Visible = true;
            this.WindowState = FormWindowState.Normal;
            this.notifyIcon.Visible = false;
        }

        private void miClose_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        private void miAbout_Click(object sender, System.EventArgs e)
        {
            // ShowDialog blocks until the box is closed; the finally block then clears the field
            // so a later click can open it again.
            if (aboutDialog == null)
            {
                try
                {
                    aboutDialog = new frmAboutBox();
                    aboutDialog.ShowDialog(this);
                }
                catch (Exception exception)
                {
                    Console.Error.WriteLine("Can not create about Windows : " + exception.ToString());
                }
                finally
                {
                    aboutDialog.Close();
                    aboutDialog = null;
                }
            }
        }

        private void timer_Tick(object sender, System.EventArgs e)
        {
            // Each 500 ms tick inverts the caption once, giving a steady blink until Activated or
            // RemovePopup disables the timer and restores the caption with state 0.
            this.timer.Enabled = false;
            FlashWindow(this.Handle, 1);
            this.timer.Enabled = true;
        }

        private void butGo_Click(object sender, System.EventArgs e)
        {
            string uri = this.cbUrl.Text.Trim();
            if (uri.ToLower().IndexOf("/web/") >= 0)
            {
                webBrowser.Navigate(uri + "?winapp=1");

                cbUrl.BeginUpdate();
                // Removes earlier copies of this URL so that the insert at index 0 moves it to the
                // top, which keeps the most recent URL first for auto-login and the Go To menu.
                for (int i = 0; i < cbUrl.Items.Count; i++)
                {
                    if (uri == cbUrl.Items[i].ToString())
                    {
                        cbUrl.Items.RemoveAt(i);
                    }
                }
                cbUrl.Items.Insert(0, uri);
                cbUrl.SelectedIndex = 0;
                cbUrl.EndUpdate();
            }
            else
            {
                MessageBox.Show(
                    "Error: Please make sure you put in the correct URL path.\r\nReplace the 'SiteSetupLogin' to your setup login of your PHP Live! system.\r\nExample: http://YourPHPLiveURL/web/SiteSetupLogin",
                    "PHP Live! WinApp Error Box"
                    );
            }
        }

        private void frmPHPLiveMain_Resize(object sender, System.EventArgs e)
        {
            // Minimizing hides the window and shows the tray icon instead. Restoring it from the
            // tray reverses this. A window that is in the tray already stays shown while it is
            // made visible again, as Mono raises Resize then, still minimized.
            if (this.WindowState == FormWindowState.Minimized && !this.notifyIcon.Visible)
            {
                this.notifyIcon.Visible = true;
                this.Visible = false;
            }
        }

        private void frmPHPLiveMain_Load(object sender, System.EventArgs e)
        {
            // restore size and location
            if (preference.Height > 0 && preference.Width > 0)
            {
                this.Size = new Size(preference.Width, preference.Height);
            }

            if (preference.LocationX >= 0 && preference.LocationY >= 0)
            {
                this.Location = new Point(preference.LocationX, preference.LocationY);
            }

            //restore previous historical url list
            this.LoadOldUrl();

            // Auto-login takes the first, most recent history entry and goes through the same path
            // as the Go button, so the "/web/" check still applies.
            if (preference.AutoLogin && this.cbUrl.Items.Count > 0)
            {
                this.cbUrl.Text = this.cbUrl.Items[0].ToString();
                this.butGo_Click(this, null);
            }

            // Transparency is a percentage where 0 is fully opaque; for example, 25 gives an
            // opacity of 0.75.
            this.SetTransparency(preference.Transparency);

            this.EnableSystemIdle(preference.SystemIdle);
        }

        private void frmPHPLiveMain_Closed(object sender, System.EventArgs e)
        {
            // save historical url
            this.SaveOldUrl();

            // save size and location
            if (this.WindowState != FormWindowState.Minimized)
            {
                preference.Width = this.Size.Width;
                preference.Height = this.Size.Height;
                preference.LocationX = this.Location.X;
                preference.LocationY = this.Location.Y;
            }

            preference.savePreference();
        }

        private void frmPHPLiveMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stays null unless the "admin_requests" frame exists and shows the request page; only
            // then is closing intercepted.
            HtmlWindow adminFrame = null;
            try
            {
                HtmlDocument mainDocument = this.webBrowser.Document;

                if (mainDocument != null)
                {
                    string adminFrameName = "admin_requests";
                    // Looking up a frame name that does not exist throws ArgumentException, which
                    // is handled below.
                    HtmlWindow tmpFrame = mainDocument.Window.Frames[adminFrameName];

                    if (tmpFrame != null && tmpFrame.Document.Url.AbsoluteUri.IndexOf(AdminPageUriKeyword) > 0)
                    {
                        adminFrame = tmpFrame;
                    }
                }
            }
            catch (ArgumentException)
            {
                // Returning without setting Cancel lets the form close normally when the frame
                // lookup fails.
                return;
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine("Unknown error : " + exception.ToString());
                return;
            }

            if (adminFrame != null)
            {
                // If the user answers Yes, the page's logout function runs. In either case this
                // close is cancelled, so the form stays open until some later Close call.
                DialogResult answer = MessageBox.Show("Close WinApp and Logout?", "Exit WinApp?", MessageBoxButtons.YesNo);
                if (answer == DialogResult.Yes)
                {
                    try
                    {
                        adminFrame.Document.InvokeScript(logoutScript, new object[] { logoutArgument });
                    }
                    catch (Exception exception)
                    {
                        Console.Error.WriteLine("Error : Can not make it logout : " + exception.ToString());
                    }
                }

                e.Cancel = true;
            }
        }

        private void frmPHPLiveMain_Activated(object sender, System.EventArgs e)
        {
            // Activating the window stops any flashing and restores the caption with state 0.
            if (this.timer.Enabled)
            {
                this.timer.Enabled = false;
                FlashWindow(this.Handle, 0);
            }

            this.isActivated = true;
        }

        private void frmPHPLiveMain_Deactivate(object sender, System.EventArgs e)
        {
            this.isActivated = false;
        }

        private void webBrowser_DocumentComplete(Object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // The URL is trimmed and lowercased, and the first matching keyword wins; the request
            // page is checked before the puller and close pages.
            if (e.Url.ToString().Trim().ToLower().IndexOf(AdminPageUriKeyword) > 0)
            {
                // RequestChat runs only when a popup marker was parsed, even if the notifier
                // itself is turned off in preferences.
                if (this.NotifyTaskbar())
                {
                    this.RequestChat();
                }
            }
            else if (e.Url.ToString().Trim().ToLower().IndexOf(numberOfVisitorsQueryPageUriKeyword) > 0)
            {
                this.TrackingTraffic(e.Url.ToString().Trim().ToLower());
            }
            else if (e.Url.ToString().Trim().ToLower().IndexOf(closePageUriKeyword) > 0)
            {
                doCloseWinApp();
            }
        }

        /// <summary>
        /// Draws attention to a new request according to the window state; a maximized window gets
        /// no cue.
        /// </summary>
        private void RequestChat()
        {
            if (this.WindowState == FormWindowState.Minimized)
            {
                // With AutoPopup, a minimized window is restored and focused. Otherwise it is made
                // visible but left minimized, and its taskbar button flashes.
                if (preference.AutoPopup)
                {
                    this.Visible = true;
                    this.WindowState = FormWindowState.Normal;
                    this.Activate();
                }
                else
                {
                    this.Visible = true;
                    this.timer.Enabled = true;
                }

                // The window is back in the taskbar, so the tray icon is hidden; this keeps Resize
                // able to send it to the tray on the next minimize.
                this.notifyIcon.Visible = false;
            }
            else if (this.WindowState == FormWindowState.Normal)
            {
                // A window the page just opened takes the place of the flash once, and the flag is
                // cleared.
                if (this.isNewWinOpen)
                {
                    this.isNewWinOpen = false;
                }
                else if (!this.isActivated)
                {
                    this.timer.Enabled = true;
                }
                //else do nothing
            }
            //else do nothing
        }

        private void doCloseWinApp()
        {
            // Closes only when the loaded body contains the close marker; Close still passes
            // through frmPHPLiveMain_Closing.
            HtmlDocument doc = this.webBrowser.Document;

            if (doc.Body != null)
            {
                string text = doc.Body.OuterHtml;

                int closeWinAppTagStartPosition = text.IndexOf(closeWinAppTag, 0);
                if (closeWinAppTagStartPosition >= 0)
                {
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Parses the first popup marker in the request frame and, if notifications are on, shows
        /// it. It returns true whenever all fields parse, so RequestChat runs even with the
        /// notifier turned off.
        /// </summary>
        private bool NotifyTaskbar()
        {
            string newMessageTime = "";
            string notificationImage = "";
            string titleText = "";
            string departmentName = "";
            string operatorName = "";

            HtmlDocument doc = this.webBrowser.Document;

            if (doc.Body == null)
            {
                return false;
            }

            string adminFrameName = "admin_requests";
            HtmlWindow adminFrame = doc.Window.Frames[adminFrameName];

            if (adminFrame == null)
            {
                return false;
            }

            // Example: with "<!-- WinApp_Popup [Hi<:>a.gif<:>10:05] -->", the 19-character opening
            // tag sets the offset to 19. The title "Hi" ends at 21, the image "a.gif" runs 24 to
            // 29, and the time "10:05" runs 32 to the closing tag at 37.
            string text = adminFrame.Document.Body.OuterHtml;

            int startTagOffset = 0;
            int endTagOffset = 0;

            int beginningOfWinAppPopupTagStartPosition = text.IndexOf(beginningOfWinAppPopupTag, 0);
            if (beginningOfWinAppPopupTagStartPosition < 0)
            {
                return false;
            }

            // Each field starts just past the previous delimiter, and the search for the next
            // delimiter begins there.
            startTagOffset = beginningOfWinAppPopupTagStartPosition + beginningOfWinAppPopupTag.Length;

            endTagOffset = text.IndexOf(delimiter, startTagOffset);
            if (endTagOffset < 0)
            {
                return false;
            }

            titleText = text.Substring(startTagOffset, endTagOffset - startTagOffset);

            startTagOffset = endTagOffset + delimiter.Length;

            endTagOffset = text.IndexOf(delimiter, startTagOffset);
            if (endTagOffset < 0)
            {
                return false;
            }

            notificationImage = text.Substring(startTagOffset, endTagOffset - startTagOffset);

            startTagOffset = endTagOffset + delimiter.Length;

            // If no third delimiter follows, the marker has three fields and the time runs to the
            // closing tag. Otherwise the time, department and operator are read in turn.
            endTagOffset = text.IndexOf(delimiter, startTagOffset);
            if (endTagOffset < 0)
            {
                endTagOffset = text.IndexOf(endOfWinAppPopupTag, startTagOffset);
                if (endTagOffset < 0)
                {
                    return false;
                }

                newMessageTime = text.Substring(startTagOffset, endTagOffset - startTagOffset);
            }
            else
            {
                newMessageTime = text.Substring(startTagOffset, endTagOffset - startTagOffset);

                startTagOffset = endTagOffset + delimiter.Length;

                endTagOffset = text.IndexOf(delimiter, startTagOffset);
                if (endTagOffset < 0)
                {
                    return false;
                }

                departmentName = text.Substring(startTagOffset, endTagOffset - startTagOffset);

                startTagOffset = endTagOffset + delimiter.Length;

                endTagOffset = text.IndexOf(endOfWinAppPopupTag, startTagOffset);
                if (endTagOffset < 0)
                {
                    return false;
                }

                operatorName = text.Substring(startTagOffset, endTagOffset - startTagOffset);
            }

            if (preference.TaskbarNotifier)
            {
                // An empty operator gives the bold title "Chat Alert", and a department is put
                // before the title in parentheses, for example "(Sales) Hi".
                string boldTitle = operatorName.Length > 0 ? operatorName : "Chat Alert";
                string normalTitle = departmentName.Length > 0 ? "(" + departmentName + ") " + titleText : titleText;
                this.manager.Show(boldTitle, normalTitle, "", notificationImage, newMessageTime);
            }

            return true;
        }

        private void TrackingTraffic(string url)
        {
            // The digits right after "counter=" name the icon resource. For example,
            // "counter=12&x" gives "12.ico"; a zero, no digits, or a number too big for an int
            // gives zero.ico. Leading zeros are kept, so "007" gives "007.ico".
            int queryCounterOffset = url.IndexOf(numberOfVisitorsQueryUriKeyword);

            if (queryCounterOffset < 0)
            {
                return;
            }

            int queryCounterStartOffset = queryCounterOffset + numberOfVisitorsQueryUriKeyword.Length;

            string numberInText = "";
            for (; queryCounterStartOffset < url.Length; queryCounterStartOffset++)
            {
                if (!Char.IsDigit(url[queryCounterStartOffset]))
                {
                    break;
                }

                numberInText += url[queryCounterStartOffset];
            }

            string iconResourceNameToUse = zeroIcon;

            int number;
            if (Int32.TryParse(numberInText, out number))
            {
                iconResourceNameToUse = number == 0 ? zeroIcon : numberInText + ".ico";
            }

            // The old icon is disposed only after the new one is assigned, so the tray never
            // points at a disposed icon.
            Icon preIcon = this.notifyIcon.Icon;
            this.notifyIcon.Icon = IconResource.getIcon(iconResourceNameToUse);
            preIcon.Dispose();
        }

        private void webBrowser_NewWindow(System.Object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The new window is not cancelled; the flag only lets RequestChat skip one flash.
            this.isNewWinOpen = true;
        }

        /// <summary>
        /// Load historical limited url
        /// </summary>
        private void LoadOldUrl()
        {
            try
            {
                // The file sits next to the executable and uses the system default encoding. A
                // missing file is logged by the outer catch and leaves the list empty.
                StreamReader streamReader = new StreamReader(Application.StartupPath + "\\urlhistory.dat", Encoding.Default);
                string line = null;

                this.cbUrl.BeginUpdate();
                try
                {
                    while (streamReader.Peek() > -1)
                    {
                        // Lines are trimmed and blank ones skipped, and entries keep file order,
                        // so the first line remains the most recent URL.
                        line = streamReader.ReadLine().Trim();

                        if (line.Length > 0)
                        {
                            this.cbUrl.Items.Add(line);
                        }
                    }
                }
                catch (Exception exception)
                {
                    Console.Error.WriteLine("Error: Can not read saved url history data : " + exception.ToString());
                }
                finally
                {
                    this.cbUrl.EndUpdate();

                    if (streamReader != null)
                    {
                        streamReader.Close();
                    }
                }
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine("Error: Can not open saved url history data : " + exception.ToString());
            }
        }

        /// <summary>
        /// Save historical limited url
        /// </summary>
        private void SaveOldUrl()
        {
            try
            {
                // Overwrites the file with one URL per line, in combo box order, so the next
                // LoadOldUrl rebuilds the same list.
                StreamWriter streamWriter = new StreamWriter(Application.StartupPath + "\\urlhistory.dat", false, Encoding.Default);
                try
                {
                    for (int i = 0; i < this.cbUrl.Items.Count; i++)
                    {
                        streamWriter.WriteLine(this.cbUrl.Items[i]);
                    }
                }
                catch (Exception exception)
                {
                    Console.Error.WriteLine("Error: Can not save url history data : " + exception.ToString());
                }
                finally
                {
                    if (streamWriter != null)
                    {
                        streamWriter.Close();
                    }
                }
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine("Error: Can not create url history data : " + exception.ToString());
            }
        }

        private void menuItemAbout_Click(object sender, System.EventArgs e)
        {
            // Passes the menu item as the sender to the tray handler, so both menus open the same
            // About box.
            this.miAbout_Click(this.menuItemAbout, null);
        }

        private void menuItemMin_Click(object sender, System.EventArgs e)
        {
            this.WindowState = FormWindowState.Minimized;
        }

        private void menuItemClose_Click(object sender, System.EventArgs e)
        {
            this.miClose_Click(this.menuItemClose, null);
        }

        private void menuItemClear_Click(object sender, System.EventArgs e)
        {
            DialogResult answer = MessageBox.Show("Click on the button below to clear your PHP Live! URL history", "Clear History?", MessageBoxButtons.YesNo);

            if (answer == DialogResult.Yes)
            {
                // Clears only the list in memory; the file is overwritten on close, so the cleared
                // history persists then.
                this.cbUrl.Items.Clear();
            }
        }

        private void menuItemGoTo_Click(object sender, System.EventArgs e)
        {
            // Each Go To submenu item's text is a history URL, which is loaded through the Go
            // button's validation.
            this.cbUrl.Text = ((MenuItem)sender).Text;
            this.butGo_Click(this.menuItemGoTo, null);
        }

        private void menuItemFile_Popup(object sender, System.EventArgs e)
        {
            // The Go To submenu is rebuilt each time the File menu opens, so it matches the
            // current history order.
            this.menuItemGoTo.MenuItems.Clear();

            if (this.cbUrl.Items.Count == 0)
            {
                return;
            }

            MenuItem[] subMenus = new MenuItem[this.cbUrl.Items.Count];
            for (int i = 0; i < this.cbUrl.Items.Count; i++)
            {
                subMenus[i] = new MenuItem(this.cbUrl.Items[i].ToString(), new System.EventHandler(this.menuItemGoTo_Click));
            }

            this.menuItemGoTo.MenuItems.AddRange(subMenus);
        }

        private void menuItemSetting_Click(object sender, System.EventArgs e)
        {
            // The dialog field guards against reopening while the modal Settings dialog is shown,
            // and the finally block resets it.
            if (preferenceDialog == null)
            {
                try
                {
                    preferenceDialog = new frmPreference();
                    preferenceDialog.ShowDialog(this);
                }
                catch (Exception exception)
                {
                    Console.Error.WriteLine("Can not create Preference Windows : " + exception.ToString());
                }
                finally
                {
                    preferenceDialog.Close();
                    preferenceDialog = null;
                }
            }
        }

        private void menuItemHelp_Click(object sender, System.EventArgs e)
        {
            if (helpDialog == null)
            {
                try
                {
                    helpDialog = new frmHelpBox();
                    helpDialog.ShowDialog(this);
                }
                catch (Exception exception)
                {
                    Console.Error.WriteLine("Can not create Help Window : " + exception.ToString());
                }
                finally
                {
                    helpDialog.Close();
                    helpDialog = null;
                }
            }
        }

        private void TaskbarNotifier_TitleClick(Object sender, EventArgs args)
        {
            // A click on the notifier title restores the window as a tray double click would.
            this.notifyIcon_DoubleClick(this, null);
        }

        /// <summary>
        /// Stops any flashing, then reruns the Resize logic, which sends a minimized window back to
        /// the tray when the tray icon is not showing.
        /// </summary>
        private void RemovePopup()
        {
            if (this.timer.Enabled)
            {
                this.timer.Enabled = false;
                FlashWindow(this.Handle, 0);
            }

            this.frmPHPLiveMain_Resize(this, null);
        }

        private void TaskbarNotifier_ContentClick(Object sender, EventArgs args)
        {
            this.RemovePopup();
            // The content click data is a script call string, for example "f(3, x)", run on the
            // main page.
            this.InvokeScriptFromMainWebBrowser((sender as TaskbarNotifier).contentClickData.ToString());
        }

        private void InvokeScriptFromMainWebBrowser(string script)
        {
            try
            {
                HtmlDocument mainDocument = this.webBrowser.Document;

                if (mainDocument == null)
                {
                    return;
                }

                // Scripts run only while the main page URL contains "admin_consol.php"; on any
                // other page the click does nothing.
                if (mainDocument.Url.AbsoluteUri.IndexOf(AdminJavascriptPageUriKeyword) < 0)
                {
                    return;
                }

                this.InvokeScript(mainDocument, script);
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine("Error : Can not execute " + script + " : " + exception.ToString());
            }
        }

        private void InvokeScript(HtmlDocument document, string script)
        {
            string scriptItself;
            object[] scriptArguments;
            this.ExtractScriptNameAndArguments(script, out scriptItself, out scriptArguments);
            document.InvokeScript(scriptItself, scriptArguments);
        }

        /// <summary>
        /// Splits "name(args)" into a trimmed name and trimmed string arguments, dropping empty
        /// pieces. For example, "f ( 3 , x )" gives "f" with {"3","x"}, "f()" gives "f" with none,
        /// and "f" or "(1)" keeps the whole string as the name with no arguments.
        /// </summary>
        private void ExtractScriptNameAndArguments(string script, out string scriptItself, out object[] arguments)
        {
            scriptItself = script;
            arguments = new object[] { };

            int argumentsOpenOffset = script.IndexOf('(');
            int argumentsCloseOffset = argumentsOpenOffset < 0 ? -1 : script.IndexOf(')', argumentsOpenOffset);
            if (argumentsOpenOffset < 0 || argumentsCloseOffset < 0)
            {
                return;
            }

            if (argumentsCloseOffset < argumentsOpenOffset)
            {
                return;
            }

            string scriptName = script.Substring(0, argumentsOpenOffset).Trim();
            if (scriptName.Length <= 0)
            {
                return;
            }
            scriptItself = scriptName;

            if (argumentsOpenOffset + 1 == argumentsCloseOffset)
            {
                return;
            }

            List<object> argumentList = new List<object>();

            // The text between the first "(" and the next ")" is split on every comma, and each
            // argument is passed as a string.
            string argumentSource = script.Substring(argumentsOpenOffset + 1, (argumentsCloseOffset - argumentsOpenOffset - 1));
            string[] argumentsString = argumentSource.Split(',');
            foreach (string argumentString in argumentsString)
            {
                string argument = argumentString.Trim();
                if (argument.Length > 0)
                {
                    argumentList.Add(argument);
                }
            }

            arguments = argumentList.ToArray();
        }

        private void taskbarNotifier_CloseClick(Object sender, EventArgs args)
        {
            this.RemovePopup();
            this.InvokeScriptFromMainWebBrowser((sender as TaskbarNotifier).closeClickData.ToString());
        }

        private void timerIdle_Tick(object sender, EventArgs e)
        {
            // The timer is stopped while the check runs and restarted at the end, so the next
            // check comes a full 5 seconds after this one finishes.
            this.timerIdle.Enabled = false;

            int lastTickCount = 0;
            int idleCount = System.Environment.TickCount - lastTickCount;
            // IdleDuration is in minutes; for example, 5 gives a threshold of 5 * 60 * 1000 =
            // 300000 ms.
            bool needToMakeIdle = idleCount > preference.IdleDuration * 60 * 1000;

            if (needToMakeIdle)
            {
                this.MakeIdleMode();
            }
            else
            {
                this.MakeActiveMode();
            }

            this.timerIdle.Enabled = true;
        }

        private void MakeActiveMode()
        {
            // The flag is cleared only after the script call succeeds on the console page, so a
            // failed attempt is retried on the next idle tick.
            if (!this.isSystemIdle)
            {
                return;
            }

            try
            {
                HtmlDocument mainDocument = this.webBrowser.Document;

                if (mainDocument != null && mainDocument.Url.AbsoluteUri.IndexOf(AdminJavascriptPageUriKeyword) > 0)
                {
                    mainDocument.InvokeScript(statusChangeScript, new object[] { statusOne, statusOne });
                    this.isSystemIdle = false;
                }
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine("Error : Can not make it active : " + exception.ToString());
            }
        }

        private void MakeIdleMode()
        {
            // Mirrors MakeActiveMode: the idle status is sent once per change, and the flag is set
            // only when the console page took the call.
            if (this.isSystemIdle)
            {
                return;
            }

            try
            {
                HtmlDocument mainDocument = this.webBrowser.Document;

                if (mainDocument != null && mainDocument.Url.AbsoluteUri.IndexOf(AdminJavascriptPageUriKeyword) > 0)
                {
                    mainDocument.InvokeScript(statusChangeScript, new object[] { statusZero, statusOne });
                    this.isSystemIdle = true;
                }
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine("Error : Can not make it idle : " + exception.ToString());
            }
        }

        #endregion

        #region edit preference
        /// <summary>
        /// Leaves the idle timer stopped; the idle checks in timerIdle_Tick run only while that
        /// timer is enabled.
        /// </summary>
        public void EnableSystemIdle(bool onOff)
        {
            this.timerIdle.Enabled = false;
        }

        public void SetTransparency(int trans)
        {
            // Converts a transparency percentage into the form's 0 to 1 opacity; for example, 100
            // gives 0, which is fully transparent.
            base.Opacity = ((double)(100 - trans)) / 100;
        }
        #endregion
    }
}
