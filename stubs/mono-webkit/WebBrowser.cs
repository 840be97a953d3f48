// Stand-in for a web engine, not a real one: Mono's System.Windows.Forms.WebBrowser loads it as
// the assembly "mono-webkit" when MONO_BROWSER_ENGINE=webkit. A plain renderer that draws
// nothing and runs no JavaScript: it loads a page and each <frame>/<iframe> it names over HTTP,
// gives each document's URL, its body's (or frameset's) outer HTML and the page's frames by name,
// raises the load events for each frame and then for the page, as a browser does, and prints
// each script call it is asked to run. Members that nothing calls throw NotImplementedException.
using System;
using System.Collections;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;

#pragma warning disable 67 // events of the interfaces that this stand-in never raises

namespace Mono.WebKit
{
    public class WebBrowser : IWebBrowser, INavigation
    {
        private Page page;

        public bool Load(IntPtr handle, int width, int height) { return true; }
        public bool Initialized { get { return true; } }
        public IDocument Document { get { return page; } }
        public IWindow Window { get { return page; } }
        public INavigation Navigation { get { return this; } }

        /// <summary>
        /// Loads the page and its frames at once, then raises the load events from the message
        /// loop, after the caller of Navigate has returned, as a browser does.
        /// </summary>
        public void Go(string url)
        {
            if (LoadStarted != null)
            {
                LoadStarted(this, new LoadStartedEventArgs(url, ""));
            }

            // Fetches the page and, recursively, every frame before returning, so Navigate blocks
            // the calling thread through all downloads, where a real engine loads in the
            // background.
            Page loaded = page = new Page(null, "", new Uri(url));
            SynchronizationContext.Current.Post(delegate { this.Finish(loaded); }, null);
        }

        private void Finish(Page loaded)
        {
            foreach (Page frame in loaded.Frames)
            {
                this.Finish(frame);
            }

            if (LoadFinished != null)
            {
                LoadFinished(this, new LoadFinishedEventArgs(loaded.Url));
            }
        }

        public void Activate() { }
        public void Deactivate() { }
        public void FocusIn(FocusOption focus) { }
        public void FocusOut() { }
        /// <summary>
        /// There is no view, so the size is ignored, while a real engine resizes its view.
        /// </summary>
        public void Resize(int width, int height) { }
        public void Shutdown() { }
        public void Go(string url, LoadFlags flags) { this.Go(url); }
        /// <summary>
        /// Loading is already over when Go returns, so there is nothing to stop, while a real
        /// engine cancels its current load.
        /// </summary>
        public void Stop() { }
        // Mono's WebBrowser refreshes whenever its form is enabled again, as after each modal
        // dialog: the stand-in keeps the page as it was loaded.
        public void Reload(ReloadOption option) { }

        public void ExecuteScript(string script) { throw Page.NotImplemented(); }
        public void Render(byte[] data) { throw Page.NotImplemented(); }
        public void Render(string html) { throw Page.NotImplemented(); }
        public void Render(string html, string uri, string contentType) { throw Page.NotImplemented(); }
        public bool Offline { get { throw Page.NotImplemented(); } set { throw Page.NotImplemented(); } }
        public bool Back() { throw Page.NotImplemented(); }
        public bool Forward() { throw Page.NotImplemented(); }
        public void Go(int index) { throw Page.NotImplemented(); }
        public void Go(int index, bool relative) { throw Page.NotImplemented(); }
        public void Home() { throw Page.NotImplemented(); }
        public void Reload() { throw Page.NotImplemented(); }
        public bool CanGoBack { get { throw Page.NotImplemented(); } }
        public bool CanGoForward { get { throw Page.NotImplemented(); } }
        public int HistoryCount { get { throw Page.NotImplemented(); } }

        public event LoadStartedEventHandler LoadStarted;
        public event LoadFinishedEventHandler LoadFinished;
        public event AlertEventHandler Alert;
        public event ContextMenuEventHandler ContextMenuShown;
        public event CreateNewWindowEventHandler CreateNewWindow;
        public event EventHandler Focus;
        public event NodeEventHandler KeyDown;
        public event NodeEventHandler KeyPress;
        public event NodeEventHandler KeyUp;
        public event LoadCommitedEventHandler LoadCommited;
        public event NodeEventHandler MouseClick;
        public event NodeEventHandler MouseDoubleClick;
        public event NodeEventHandler MouseDown;
        public event NodeEventHandler MouseEnter;
        public event NodeEventHandler MouseLeave;
        public event NodeEventHandler MouseMove;
        public event NodeEventHandler MouseUp;
        public event NavigationRequestedEventHandler NavigationRequested;
        public event ProgressChangedEventHandler ProgressChanged;
        public event SecurityChangedEventHandler SecurityChanged;
        public event StatusChangedEventHandler StatusChanged;
    }

    /// <summary>
    /// One loaded page, the top page or a frame. It stands for the page's window, its document
    /// and its body element at once.
    /// </summary>
    public class Page : IWindow, IDocument, IElement
    {
        private readonly Page parent;
        private readonly string url;
        private readonly string outerHtml;
        private readonly WindowCollection frames = new WindowCollection();

        public Page(Page parent, string name, Uri uri)
        {
            this.parent = parent;
            this.Name = name;
            this.url = uri.AbsoluteUri;

            string html;
            try
            {
                using (WebClient client = new WebClient())
                {
                    html = client.DownloadString(uri);
                }
            }
            catch (WebException exception)
            {
                html = "<body>" + exception.Message + "</body>";
            }

            foreach (Match frame in Regex.Matches(html, @"<i?frame\b[^>]*>", RegexOptions.IgnoreCase))
            {
                string src = Attribute(frame.Value, "src");
                if (src != null)
                {
                    this.frames.Add(new Page(this, Attribute(frame.Value, "name") ?? "", new Uri(uri, src)));
                }
            }

            Match body = Regex.Match(html, @"<(body|frameset)\b.*</\1\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // OuterHTML is the downloaded source from the first body or frameset tag to its last
            // closing tag. A real engine serializes its live DOM instead, so changes made by
            // scripts never show here.
            this.outerHtml = body.Success ? body.Value : html;
        }

        private static string Attribute(string tag, string name)
        {
            Match attribute = Regex.Match(tag, @"\b" + name + @"\s*=\s*[""']?([^""'\s>]*)", RegexOptions.IgnoreCase);
            return attribute.Success ? attribute.Groups[1].Value : null;
        }

        internal static System.Exception NotImplemented()
        {
            return new NotImplementedException("not in the stand-in web engine");
        }

        public string Name { get; set; }
        public string Url { get { return this.url; } }
        public IWindowCollection Frames { get { return this.frames; } }
        public IWindow Parent { get { return this.parent; } }
        public IWindow Top { get { return this.parent == null ? this : this.parent.Top; } }
        public IDocument Document { get { return this; } }
        public IWindow Window { get { return this; } }
        public IElement Body { get { return this; } }
        public string OuterHTML { get { return this.outerHtml; } set { throw NotImplemented(); } }

        public string InvokeScript(string script)
        {
            // Prints the script and returns an empty string instead of running it in this page and
            // returning its result, as a real engine does.
            Console.WriteLine("InvokeScript in " + this.url + ": " + script);
            Console.Out.Flush();
            return "";
        }

        // IWindow
        public void AttachEventHandler(string eventName, EventHandler handler) { throw NotImplemented(); }
        public void DetachEventHandler(string eventName, EventHandler handler) { throw NotImplemented(); }
        public void Focus() { throw NotImplemented(); }
        public void Open(string url) { throw NotImplemented(); }
        public void ScrollTo(int x, int y) { throw NotImplemented(); }
        public IHistory History { get { throw NotImplemented(); } }
        public string StatusText { get { throw NotImplemented(); } }
        public event EventHandler Error;
        public event EventHandler Load;
        public event EventHandler Scroll;
        public event EventHandler Unload;
        event EventHandler IWindow.OnBlur { add { } remove { } }
        event EventHandler IWindow.OnFocus { add { } remove { } }

        // IDocument
        public IAttribute CreateAttribute(string name) { throw NotImplemented(); }
        public IElement CreateElement(string tagName) { throw NotImplemented(); }
        public IElement GetElement(int x, int y) { throw NotImplemented(); }
        public IElement GetElementById(string id) { throw NotImplemented(); }
        public IElementCollection GetElementsByTagName(string id) { throw NotImplemented(); }
        public void Write(string text) { throw NotImplemented(); }
        public IElement Active { get { throw NotImplemented(); } }
        public string ActiveLinkColor { get { throw NotImplemented(); } set { throw NotImplemented(); } }
        public IElementCollection Anchors { get { throw NotImplemented(); } }
        public IElementCollection Applets { get { throw NotImplemented(); } }
        public string BackColor { get { throw NotImplemented(); } set { throw NotImplemented(); } }
        public string Background { get { throw NotImplemented(); } set { throw NotImplemented(); } }
        public string Charset { get { throw NotImplemented(); } set { throw NotImplemented(); } }
        public string Cookie { get { throw NotImplemented(); } set { throw NotImplemented(); } }
        public IDocumentType DocType { get { throw NotImplemented(); } }
        public IElement DocumentElement { get { throw NotImplemented(); } }
        public string Domain { get { throw NotImplemented(); } }
        public string ForeColor { get { throw NotImplemented(); } set { throw NotImplemented(); } }
        public IElementCollection Forms { get { throw NotImplemented(); } }
        public IElementCollection Images { get { throw NotImplemented(); } }
        public IDOMImplementation Implementation { get { throw NotImplemented(); } }
        public string LinkColor { get { throw NotImplemented(); } set { throw NotImplemented(); } }
        public IElementCollection Links { get { throw NotImplemented(); } }
        public IStylesheetList Stylesheets { get { throw NotImplemented(); } }
        public string Title { get { throw NotImplemented(); } set { throw NotImplemented(); } }
        public string VisitedLinkColor { get { throw NotImplemented(); } set { throw NotImplemented(); } }
        public event EventHandler LoadStopped;

        // IElement
        public IElement AppendChild(IElement child) { throw NotImplemented(); }
        public void Blur() { throw NotImplemented(); }
        public string GetAttribute(string name) { throw NotImplemented(); }
        public bool HasAttribute(string name) { throw NotImplemented(); }
        public void ScrollIntoView(bool alignWithTop) { throw NotImplemented(); }
        public void SetAttribute(string name, string value) { throw NotImplemented(); }
        public IElementCollection All { get { throw NotImplemented(); } }
        public IElementCollection Children { get { throw NotImplemented(); } }
        public int ClientHeight { get { throw NotImplemented(); } }
        public int ClientWidth { get { throw NotImplemented(); } }
        public System.IO.Stream ContentStream { get { throw NotImplemented(); } }
        public bool Disabled { get { throw NotImplemented(); } set { throw NotImplemented(); } }
        public string InnerHTML { get { throw NotImplemented(); } set { throw NotImplemented(); } }
        public string InnerText { get { throw NotImplemented(); } set { throw NotImplemented(); } }
        public int OffsetHeight { get { throw NotImplemented(); } }
        public int OffsetLeft { get { throw NotImplemented(); } }
        public IElement OffsetParent { get { throw NotImplemented(); } }
        public int OffsetTop { get { throw NotImplemented(); } }
        public int OffsetWidth { get { throw NotImplemented(); } }
        public string OuterText { get { throw NotImplemented(); } set { throw NotImplemented(); } }
        public int ScrollHeight { get { throw NotImplemented(); } }
        public int ScrollLeft { get { throw NotImplemented(); } set { throw NotImplemented(); } }
        public int ScrollTop { get { throw NotImplemented(); } set { throw NotImplemented(); } }
        public int ScrollWidth { get { throw NotImplemented(); } }
        public string Style { get { throw NotImplemented(); } set { throw NotImplemented(); } }
        public int TabIndex { get { throw NotImplemented(); } set { throw NotImplemented(); } }
        public string TagName { get { throw NotImplemented(); } }

        // INode
        public INode AppendChild(INode child) { throw NotImplemented(); }
        public void AttachEventHandler(string eventName, Delegate handler) { throw NotImplemented(); }
        public void DetachEventHandler(string eventName, Delegate handler) { throw NotImplemented(); }
        public void FireEvent(string eventName) { throw NotImplemented(); }
        public INode InsertBefore(INode newChild, INode refChild) { throw NotImplemented(); }
        public INode RemoveChild(INode child) { throw NotImplemented(); }
        public INode ReplaceChild(INode newChild, INode oldChild) { throw NotImplemented(); }
        public IntPtr AccessibleObject { get { throw NotImplemented(); } }
        public IAttributeCollection Attributes { get { throw NotImplemented(); } }
        public INodeList ChildNodes { get { throw NotImplemented(); } }
        public INode FirstChild { get { throw NotImplemented(); } }
        public INode LastChild { get { throw NotImplemented(); } }
        public string LocalName { get { throw NotImplemented(); } }
        public INode Next { get { throw NotImplemented(); } }
        public IDocument Owner { get { throw NotImplemented(); } }
        INode INode.Parent { get { throw NotImplemented(); } }
        public INode Previous { get { throw NotImplemented(); } }
        public NodeType Type { get { throw NotImplemented(); } }
        public string Value { get { throw NotImplemented(); } set { throw NotImplemented(); } }
        public event NodeEventHandler Click;
        public event NodeEventHandler DoubleClick;
        public event NodeEventHandler KeyDown;
        public event NodeEventHandler KeyPress;
        public event NodeEventHandler KeyUp;
        public event NodeEventHandler MouseDown;
        public event NodeEventHandler MouseEnter;
        public event NodeEventHandler MouseLeave;
        public event NodeEventHandler MouseMove;
        public event NodeEventHandler MouseOver;
        public event NodeEventHandler MouseUp;
        public event NodeEventHandler OnBlur;
        public event NodeEventHandler OnFocus;
    }

    /// <summary>
    /// A page's frames, in the order the page names them.
    /// </summary>
    public class WindowCollection : ArrayList, IWindowCollection
    {
        IWindow IWindowCollection.this[int index]
        {
            get { return (IWindow)this[index]; }
            set { this[index] = value; }
        }
    }
}
