/*
 * Checks the main window's own features: the URL history in the combo box, the size, place and
 * transparency restored from the saved files, tray minimizing, the Go To and Clear menus, the
 * Settings dialog, and the Help and About boxes. Modal dialogs are answered through Answer, which
 * must be set up before the click that opens them. Closing writes the history and preferences to
 * files, and the next StartMainWindow reads them back.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PHPLive;
using Xunit;

namespace PHPLive.Tests
{
    public class MainWindowTests : WindowTest
    {
        private static string[] History(frmPHPLiveMain form)
        {
            // Lists the combo box entries in order, newest first, as strings.
            return Field<ComboBox>(form, "cbUrl").Items.Cast<object>().Select(item => item.ToString()).ToArray();
        }

        [Fact]
        public void StartRestoresHistorySizePlaceAndTransparencyAndAutoLoginOpensNewestEntry()
        {
            string newest = this.Server.Root + "web/admin_puller.php";
            // The empty line must be dropped; only the newest URL and the old one stay.
            File.WriteAllLines(SavedFile("urlhistory.dat"), new[] { newest, "", "http://old.example/web/x" });
            File.WriteAllLines(SavedFile("preference.dat"), new[] { "Width=500", "Height=400", "LocationX=30", "LocationY=40", "Transparency=20", "AutoLogin=True" });

            frmPHPLiveMain form = StartMainWindow();

            Assert.Equal(new[] { newest, "http://old.example/web/x" }, History(form));
            Assert.Equal(new Size(500, 400), form.Size);
            Assert.Equal(new Point(30, 40), form.Location);
            // Transparency=20 gives an opacity of 1 - 20/100 = 0.8.
            Assert.Equal(0.8, form.Opacity, 3);
            // AutoLogin opens the newest entry, which the server sees with ?winapp=1 appended.
            PumpUntil(() => this.Server.Requests.Contains("/web/admin_puller.php?winapp=1"));
        }

        [Fact]
        public void GoOpensAWebUrlAndMovesItToTheTopOfTheHistoryAndRefusesAnyOther()
        {
            frmPHPLiveMain form = StartMainWindow();
            string first = this.Server.Root + "web/admin_puller.php";
            string second = this.Server.Root + "web/index.php";

            Go(form, first);
            Go(form, second);
            // Opening first again moves it to the top rather than adding a duplicate, so the order
            // goes [first], [second, first], [first, second].
            Go(form, first);

            Assert.Equal(new[] { first, second }, History(form));
            Assert.Contains("/web/admin_puller.php?winapp=1", this.Server.Requests);

            // The admin/ path is refused: an error box appears and the history stays the same.
            Field<ComboBox>(form, "cbUrl").Text = this.Server.Root + "admin/";
            Func<bool> answered = Answer("PHP Live! WinApp Error Box", "OK");
            Field<Button>(form, "butGo").PerformClick();
            Assert.True(answered());
            Assert.Equal(new[] { first, second }, History(form));
        }

        [Fact]
        public void GoToListsTheHistoryAndOpensTheClickedUrl()
        {
            frmPHPLiveMain form = StartMainWindow();
            string first = this.Server.Root + "web/admin_puller.php";
            string second = this.Server.Root + "web/admin_puller.php?counter=2";
            Go(form, first);
            Go(form, second);

            MenuItem goTo = Field<MenuItem>(form, "menuItemGoTo");
            // Raising the File menu's OnPopup fills Go To from the history, newest first.
            Raise(Field<MenuItem>(form, "menuItemFile"), "OnPopup");
            Assert.Equal(new[] { second, first }, goTo.MenuItems.Cast<MenuItem>().Select(item => item.Text).ToArray());

            // Item 1 is first, so opening it moves first back to the top.
            goTo.MenuItems[1].PerformClick();
            Assert.Equal(new[] { first, second }, History(form));
        }

        [Fact]
        public void ClearHistoryEmptiesTheHistoryOnlyOnYes()
        {
            frmPHPLiveMain form = StartMainWindow();
            Go(form, this.Server.Root + "web/admin_puller.php");
            MenuItem clear = Field<MenuItem>(form, "menuItemClear");

            Func<bool> answered = Answer("Clear History?", "No");
            clear.PerformClick();
            // Answering No keeps the one entry.
            Assert.True(answered());
            Assert.Single(History(form));

            answered = Answer("Clear History?", "Yes");
            clear.PerformClick();
            Assert.True(answered());
            Assert.Empty(History(form));
        }

        [Fact]
        public void MinimizeHidesTheWindowToTheTrayAndATrayClickBringsItBack()
        {
            frmPHPLiveMain form = StartMainWindow();
            NotifyIcon notifyIcon = Field<NotifyIcon>(form, "notifyIcon");
            // The tray icon's menu holds exactly Close and About, and About at index 1 is clicked
            // in the last test.
            Assert.Equal(new[] { "Close", "About" }, notifyIcon.ContextMenu.MenuItems.Cast<MenuItem>().Select(item => item.Text).ToArray());

            Field<MenuItem>(form, "menuItemMin").PerformClick();
            PumpUntil(() => !form.Visible);
            Assert.True(notifyIcon.Visible);

            Raise(notifyIcon, "OnClick");
            PumpUntil(() => form.WindowState == FormWindowState.Normal);
            Assert.True(form.Visible);
            Assert.False(notifyIcon.Visible);
        }

        [Fact]
        public void CloseSavesHistorySizeAndPlaceAndTheNextStartRestoresThem()
        {
            frmPHPLiveMain form = StartMainWindow();
            string url = this.Server.Root + "web/admin_puller.php";
            Go(form, url);
            form.Size = new Size(520, 430);
            form.Location = new Point(15, 25);

            Field<MenuItem>(form, "menuItemClose").PerformClick();
            // Closing through the menu disposes the form and writes the saved files.
            Assert.True(form.IsDisposed);

            // StartMainWindow clears the preference singleton, so the new window reads the files
            // just written.
            frmPHPLiveMain next = StartMainWindow();
            Assert.Equal(new[] { url }, History(next));
            Assert.Equal(new Size(520, 430), next.Size);
            Assert.Equal(new Point(15, 25), next.Location);
        }

        [Fact]
        public void SettingsOkSavesAndAppliesThePreferencesAndCancelChangesNothing()
        {
            frmPHPLiveMain form = StartMainWindow();
            MenuItem settings = Field<MenuItem>(form, "menuItemSetting");

            Func<bool> answered = Answer("Settings", "Cancel", dialog => Field<NumericUpDown>(dialog, "nudTransparency").Value = 50);
            settings.PerformClick();
            Assert.True(answered());
            Assert.Equal(1.0, form.Opacity, 3);
            // Cancel ignores the changed value 50, keeps the opacity at 1.0 and writes no
            // preference file.
            Assert.False(File.Exists(SavedFile("preference.dat")));

            answered = Answer("Settings", "OK", dialog =>
            {
                Field<NumericUpDown>(dialog, "nudTransparency").Value = 30;
                Field<CheckBox>(dialog, "cbAutoPopup").Checked = true;
            });
            settings.PerformClick();
            Assert.True(answered());
            // OK applies and saves transparency 30, which gives opacity 1 - 30/100 = 0.7.
            Assert.Equal(0.7, form.Opacity, 3);
            Assert.True(Preference.GetInstance().AutoPopup);
            Assert.Contains("Transparency=30", File.ReadAllLines(SavedFile("preference.dat")));
        }

        [Fact]
        public void HelpAndAboutAreModalDialogsOneAtATime()
        {
            frmPHPLiveMain form = StartMainWindow();

            Func<bool> answered = Answer("Help", "OK");
            Field<MenuItem>(form, "menuItemHelp").PerformClick();
            Assert.True(answered());

            int aboutBoxes = 0;
            answered = Answer("About", "OK", dialog =>
            {
                // While one About box is open, the tray's About is clicked again; a count of 1
                // shows that no second box opened.
                Field<NotifyIcon>(form, "notifyIcon").ContextMenu.MenuItems[1].PerformClick();
                aboutBoxes = Application.OpenForms.OfType<frmAboutBox>().Count();
                Assert.Contains("PHPLive version", Field<Label>(dialog, "labelName").Text);
            });
            Field<MenuItem>(form, "menuItemAbout").PerformClick();
            Assert.True(answered());
            Assert.Equal(1, aboutBoxes);
            // After OK no About box remains.
            Assert.Empty(Application.OpenForms.OfType<frmAboutBox>());
        }
    }
}
