using System;
using System.Windows.Forms;

namespace PHPLive
{
    /// <summary>
    /// Holds the one taskbar notifier of the main window, wired to the window's click handlers.
    /// </summary>
    public class TaskbarNotifierManager
    {
        private TaskbarNotifier taskbarNotifier = new TaskbarNotifier();

        public TaskbarNotifierManager(Form owner, EventHandler titleClick, EventHandler contentClick, EventHandler closeClick)
        {
            this.taskbarNotifier.TitleClick += titleClick;
            this.taskbarNotifier.ContentClick += contentClick;
            this.taskbarNotifier.CloseClick += closeClick;
        }

        /// <summary>
        /// Fills the notifier and shows it. The click data is handed back by both content and close
        /// clicks.
        /// </summary>
        public void Show(string title, string normalTitle, string clickData, string image, string time)
        {
            this.taskbarNotifier.contentClickData = clickData;
            this.taskbarNotifier.closeClickData = clickData;
            this.taskbarNotifier.Show(title, normalTitle, image, time);
        }
    }
}
