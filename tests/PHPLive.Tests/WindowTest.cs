using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using PHPLive;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PHPLive.Tests
{
    /// <summary>
    /// Starts the main window as Main does, beside the chat pages of stubs/chat served from
    /// 127.0.0.1, and drives it through its own controls and handlers.
    /// </summary>
    public abstract class WindowTest : IDisposable
    {
        internal static readonly string RepositoryRoot = FindRepositoryRoot();
        protected readonly ChatServer Server = new ChatServer(Path.Combine(RepositoryRoot, "stubs", "chat"));
        protected readonly StringWriter EngineOutput = new StringWriter();
        private readonly TextWriter consoleOut = Console.Out;

        private static Exception handlerException;

        /// <summary>
        /// An exception in a handler fails the test that pumps it, instead of Mono's exception
        /// dialog or exit.
        /// </summary>
        static WindowTest()
        {
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += (sender, e) => handlerException = e.Exception;
        }

        protected WindowTest()
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            DeleteSavedFiles();
            Console.SetOut(this.EngineOutput);
        }

        public void Dispose()
        {
            // Mono raises Closing on Dispose: a page with no console spares the logout question.
            foreach (frmPHPLiveMain form in Application.OpenForms.OfType<frmPHPLiveMain>().ToArray())
            {
                Go(form, this.Server.Root + "web/admin_puller.php");
            }

            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
            {
                form.Dispose();
            }

            Console.SetOut(this.consoleOut);
            DeleteSavedFiles();
            this.Server.Dispose();
        }

        protected static string SavedFile(string name)
        {
            return Path.Combine(Application.StartupPath, name);
        }

        private static void DeleteSavedFiles()
        {
            File.Delete(SavedFile("urlhistory.dat"));
            File.Delete(SavedFile("preference.dat"));
        }

        private static string FindRepositoryRoot()
        {
            string directory = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(directory, "stubs")))
            {
                directory = Path.GetDirectoryName(directory);
            }

            return directory;
        }

        /// <summary>
        /// A new start: the preferences are read again, as in a new process.
        /// </summary>
        protected static frmPHPLiveMain StartMainWindow()
        {
            typeof(Preference).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            frmPHPLiveMain form = new frmPHPLiveMain();
            form.Show();
            Application.DoEvents();
            return form;
        }

        protected static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        /// <summary>
        /// Calls a handler that the user's click or the framework would call, such as OnClick.
        /// </summary>
        protected static void Raise(object target, string method, EventArgs args = null)
        {
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { args ?? EventArgs.Empty });
        }

        protected static void PumpUntil(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
                if (handlerException != null)
                {
                    Exception exception = handlerException;
                    handlerException = null;
                    throw new Exception("a handler failed", exception);
                }
            }

            Assert.True(condition(), "timed out");
        }

        /// <summary>
        /// Types the URL, clicks Go and waits until the page and its frames are loaded.
        /// </summary>
        protected static void Go(frmPHPLiveMain form, string url)
        {
            WebBrowser webBrowser = Field<WebBrowser>(form, "webBrowser");
            bool loaded = false;
            WebBrowserDocumentCompletedEventHandler completed = delegate(object sender, WebBrowserDocumentCompletedEventArgs e)
            {
                loaded |= e.Url.AbsoluteUri == url + "?winapp=1";
            };
            webBrowser.DocumentCompleted += completed;
            Field<ComboBox>(form, "cbUrl").Text = url;
            Raise(Field<Button>(form, "butGo"), "OnClick");
            PumpUntil(() => loaded || form.IsDisposed);
            webBrowser.DocumentCompleted -= completed;
        }

        /// <summary>
        /// Runs the action on the next modal window of that title once it is shown, then clicks
        /// its button of that text. Returns a check that it was answered.
        /// </summary>
        protected static Func<bool> Answer(string title, string button, Action<Form> action = null)
        {
            bool answered = false;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Text == title && form.Visible);
                if (dialog != null)
                {
                    timer.Dispose();
                    if (action != null)
                    {
                        action(dialog);
                    }

                    Controls(dialog).OfType<Button>().First(b => b.Text == button).PerformClick();
                    answered = true;
                }
            };
            timer.Start();
            return () => answered;
        }

        protected static IEnumerable<Control> Controls(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(Controls(child)));
        }
    }

    /// <summary>
    /// Serves the chat pages from 127.0.0.1 on a free port: the files below a folder, and pages
    /// that a test adds.
    /// </summary>
    public class ChatServer : IDisposable
    {
        public readonly string Root;
        public readonly Dictionary<string, string> Pages = new Dictionary<string, string>();
        public readonly List<string> Requests = new List<string>();
        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;

        public ChatServer(string folder)
        {
            this.folder = folder;
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            this.Root = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            this.listener.Prefixes.Add(this.Root);
            this.listener.Start();
            new Thread(this.Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    HttpListenerContext context = this.listener.GetContext();
                    string path = context.Request.Url.AbsolutePath;
                    lock (this.Requests)
                    {
                        this.Requests.Add(context.Request.Url.PathAndQuery);
                    }

                    string page;
                    string file = Path.Combine(this.folder, path.TrimStart('/'));
                    lock (this.Pages)
                    {
                        page = this.Pages.ContainsKey(path) ? this.Pages[path] : File.Exists(file) ? File.ReadAllText(file) : null;
                    }

                    context.Response.StatusCode = page == null ? 404 : 200;
                    byte[] body = Encoding.UTF8.GetBytes(page ?? "");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
                // the listener was stopped
            }
        }

        public void Dispose()
        {
            this.listener.Close();
        }
    }
}
