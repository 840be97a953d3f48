/*
 * Drives the main window against the local chat server and checks what loaded pages make it do:
 * the taskbar notifier's texts and picture, the flashing timer, restoring from the tray, the tray
 * counter icon, closing on a close page and the logout question. Each test starts the window
 * through a helper that resets the preferences, so any preference a test sets must come after that
 * start. A page a test puts in Server.Pages replaces the served folder's file of the same path.
 */
using System;
using System.IO;
using System.Windows.Forms;
using PHPLive;
using Xunit;

namespace PHPLive.Tests
{
    /// <summary>
    /// What the loaded pages make the main window do, with the stand-in web engine and the chat
    /// pages.
    /// </summary>
    public class ChatPageTests : WindowTest
    {
        private string AdminConsole
        {
            get { return this.Server.Root + "web/admin_consol.php"; }
        }

        private static TaskbarNotifier Notifier(frmPHPLiveMain form)
        {
            // Reaches the notifier by reflection through the private fields "manager" and then
            // "taskbarNotifier", so renaming either field breaks every test that uses this helper.
            return Field<TaskbarNotifier>(Field<TaskbarNotifierManager>(form, "manager"), "taskbarNotifier");
        }

        private static frmPHPLiveMain StartMinimized(bool autoPopup)
        {
            frmPHPLiveMain form = StartMainWindow();
            // Set after StartMainWindow, because that call clears the Preference singleton and a
            // value set earlier would be lost.
            Preference.GetInstance().AutoPopup = autoPopup;
            // Clicks the window's own Minimize item and waits until the form is hidden, so each
            // caller starts from the tray.
            Field<MenuItem>(form, "menuItemMin").PerformClick();
            PumpUntil(() => !form.Visible);
            return form;
        }

        private static frmPHPLiveMain StartInactive(bool taskbarNotifier)
        {
            frmPHPLiveMain form = StartMainWindow();
            Preference.GetInstance().TaskbarNotifier = taskbarNotifier;
            // Showing and activating another form takes the focus, and waiting for isActivated to
            // clear makes sure the chat request meets an inactive window; Dispose later disposes
            // this form with the rest.
            Form other = new Form();
            other.Show();
            other.Activate();
            PumpUntil(() => !Field<bool>(form, "isActivated"));
            return form;
        }

        [Fact]
        public void ChatRequestPopsUpTheNotifierAndFlashesTheInactiveWindow()
        {
            frmPHPLiveMain form = StartInactive(true);

            // No page is added here, so the console's request frame gets admin_requests.php from
            // the served folder, and the expected texts below come from that page.
            Go(form, this.AdminConsole);

            TaskbarNotifier notifier = Notifier(form);
            Assert.True(notifier.Visible);
            Assert.Equal("Ann", notifier.Controls["titleLabel"].Text);
            Assert.Equal("(Sales) New chat", notifier.Controls["contentLabel"].Text);
            Assert.Equal("10:42", notifier.Controls["timeLabel"].Text);
            Assert.Equal("http://127.0.0.1:8000/web/chat.png", ((PictureBox)notifier.Controls["pictureBox"]).ImageLocation);
            // A running timer is how these tests tell that the window flashes.
            Assert.True(Field<Timer>(form, "timer").Enabled);
        }

        [Fact]
        public void ShortMarkerAlertsAsChatAlertAndAutoPopupRestoresTheMinimizedWindow()
        {
            // A marker with three fields, split on "<:>" into content, picture and time, gives the
            // fixed title "Chat Alert" and the content "New chat".
            this.Server.Pages["/web/admin_requests.php"] = "<body><!-- WinApp_Popup [New chat<:>chat.png<:>09:15] --></body>";
            frmPHPLiveMain form = StartMinimized(true);

            Go(form, this.AdminConsole);

            Assert.Equal("Chat Alert", Notifier(form).Controls["titleLabel"].Text);
            Assert.Equal("New chat", Notifier(form).Controls["contentLabel"].Text);
            // With AutoPopup on, the alert brings the hidden window back to Normal and hides the
            // tray icon.
            PumpUntil(() => form.WindowState == FormWindowState.Normal);
            Assert.True(form.Visible);
            Assert.False(Field<NotifyIcon>(form, "notifyIcon").Visible);
        }

        [Fact]
        public void WithTheNotifierOffAChatRequestStillFlashesTheWindow()
        {
            frmPHPLiveMain form = StartInactive(false);

            Go(form, this.AdminConsole);

            Assert.False(Notifier(form).Visible);
            Assert.True(Field<Timer>(form, "timer").Enabled);
        }

        /// <summary>
        /// The first case loads the requests page directly rather than inside the console. The
        /// other cases have no marker, two fields, a missing "]" with three or five fields, or four
        /// fields, and none of them may alert.
        /// </summary>
        [Theory]
        [InlineData("web/admin_requests.php", "<body><!-- WinApp_Popup [a<:>b<:>c] --></body>")]
        [InlineData("web/admin_consol.php", "<body>no marker</body>")]
        [InlineData("web/admin_consol.php", "<body><!-- WinApp_Popup [a<:>b] --></body>")]
        [InlineData("web/admin_consol.php", "<body><!-- WinApp_Popup [a<:>b<:>c --></body>")]
        [InlineData("web/admin_consol.php", "<body><!-- WinApp_Popup [a<:>b<:>c<:>d] --></body>")]
        [InlineData("web/admin_consol.php", "<body><!-- WinApp_Popup [a<:>b<:>c<:>d<:>e --></body>")]
        public void NoFrameOrABrokenMarkerAlertsNothing(string page, string requests)
        {
            this.Server.Pages["/web/admin_requests.php"] = requests;
            // AutoPopup is off, so a window that is still hidden also shows that no popup
            // happened.
            frmPHPLiveMain form = StartMinimized(false);

            Go(form, this.Server.Root + page);

            Assert.False(Notifier(form).Visible);
            Assert.False(form.Visible);
            Assert.False(Field<Timer>(form, "timer").Enabled);
        }

        [Fact]
        public void NotifierContentAndCloseStopFlashingAndRunTheScriptAndTitleRestoresTheWindow()
        {
            frmPHPLiveMain form = StartInactive(true);
            Go(form, this.AdminConsole);
            TaskbarNotifier notifier = Notifier(form);

            // The engine writes each script it runs to Console.Out, which EngineOutput captures,
            // as "page?winapp=1: script".
            Raise(notifier.Controls["contentLabel"], "OnClick");
            Assert.False(Field<Timer>(form, "timer").Enabled);
            Assert.Contains("admin_consol.php?winapp=1: eval ('()');", this.EngineOutput.ToString());

            Field<MenuItem>(form, "menuItemMin").PerformClick();
            PumpUntil(() => !form.Visible);
            Raise(notifier.Controls["titleLabel"], "OnClick");
            // Both conditions are awaited because the form becomes Visible and returns to Normal
            // as separate steps.
            PumpUntil(() => form.WindowState == FormWindowState.Normal && form.Visible);

            ((Button)notifier.Controls["closeButton"]).PerformClick();
            Assert.False(notifier.Visible);
            // Splitting on the script gives one more part than it has occurrences, so 2 means the
            // content click and the close button each ran it once.
            Assert.Equal(2, this.EngineOutput.ToString().Split(new[] { "eval ('()');" }, StringSplitOptions.None).Length - 1);
        }

        [Theory]
        [InlineData("web/admin_consol.php", "3.ico")]
        [InlineData("web/admin_puller.php?counter=0", "zero.ico")]
        [InlineData("web/admin_puller.php?counter=x", "zero.ico")]
        [InlineData("web/admin_puller.php?counter=12", "zero.ico")]
        public void VisitorCounterSetsTheTrayIcon(string page, string icon)
        {
            frmPHPLiveMain form = StartMainWindow();

            Go(form, this.Server.Root + page);

            // The console page sets 3.ico. A puller counter of 0, a counter that is not a number
            // such as "x", and 12 all set zero.ico.
            Assert.Equal(IconBytes(IconResource.getIcon(icon)), IconBytes(Field<NotifyIcon>(form, "notifyIcon").Icon));
            // Also requires that the icon is not 1.ico, so the first assert cannot pass on that
            // icon.
            Assert.NotEqual(IconBytes(IconResource.getIcon("1.ico")), IconBytes(Field<NotifyIcon>(form, "notifyIcon").Icon));
        }

        private static byte[] IconBytes(System.Drawing.Icon icon)
        {
            // Icon has no value equality, so two icons are compared by the bytes they save.
            MemoryStream stream = new MemoryStream();
            icon.Save(stream);
            return stream.ToArray();
        }

        [Fact]
        public void ClosePageClosesTheProgramOnlyWithTheCloseMarker()
        {
            frmPHPLiveMain form = StartMainWindow();
            string closePage = this.Server.Root + "web/index.php?wflag=1";

            // While the added page answers for index.php, loading the close page must leave the
            // program open.
            this.Server.Pages["/web/index.php"] = "<body>still logged in</body>";
            Go(form, closePage);
            Assert.False(form.IsDisposed);

            // Removing the added page lets the served folder's index.php answer instead, and with
            // that page the form is disposed.
            this.Server.Pages.Remove("/web/index.php");
            Go(form, closePage);
            Assert.True(form.IsDisposed);
        }

        [Theory]
        [InlineData("No")]
        [InlineData("Yes")]
        public void ClosingWithTheConsoleLoadedAsksToLogOutAndKeepsTheWindow(string answer)
        {
            frmPHPLiveMain form = StartMainWindow();
            Go(form, this.AdminConsole);

            // Set up before the click, because the question is modal and PerformClick returns only
            // after Answer's timer has clicked the button.
            Func<bool> answered = Answer("Exit WinApp?", answer);
            Field<MenuItem>(form, "menuItemClose").PerformClick();
            PumpUntil(answered);

            // Only "Yes" runs do_logout in the requests frame, and with either answer the form
            // stays open.
            Assert.Equal(answer == "Yes", this.EngineOutput.ToString().Contains("admin_requests.php: eval ('do_logout(\"1\")');"));
            Assert.False(form.IsDisposed);
        }
    }
}
