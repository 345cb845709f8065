// Stand-in for the browser engine behind Mono's System.Windows.Forms.WebBrowser (loaded when
// MONO_BROWSER_ENGINE=webkit): no window, no page; a navigation is one HTTP GET of the URL.
using System;
using System.Net;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit {
	/// <summary>
	/// Implements the browser-engine interfaces without rendering. Go(url) does one WebClient GET,
	/// discarding the bytes and swallowing WebException, and Go(url, flags) ignores its flags. Most
	/// other members return false, null or zero, or do nothing. No event is ever raised.
	/// </summary>
	public class WebBrowser : IWebBrowser, INavigation {
		public bool Load(IntPtr handle, int width, int height) { return false; }
		public INavigation Navigation { get { return this; } }

		public void Go(string url) {
			try {
				new WebClient().DownloadData(url);
			} catch (WebException) {
				// a browser shows an error page; the caller gets no exception
			}
		}
		public void Go(string url, LoadFlags flags) { Go(url); }

		public void Activate() {}
		public void Deactivate() {}
		public void ExecuteScript(string script) {}
		public void FocusIn(FocusOption focus) {}
		public void FocusOut() {}
		public void Render(byte[] data) {}
		public void Render(string html) {}
		public void Render(string html, string uri, string contentType) {}
		public void Resize(int width, int height) {}
		public void Shutdown() {}
		public IDocument Document { get { return null; } }
		public bool Initialized { get { return false; } }
		public bool Offline { get { return false; } set {} }
		public IWindow Window { get { return null; } }
		public bool Back() { return false; }
		public bool Forward() { return false; }
		public void Go(int index) {}
		public void Go(int index, bool relative) {}
		public void Home() {}
		public void Reload() {}
		public void Reload(ReloadOption option) {}
		public void Stop() {}
		public bool CanGoBack { get { return false; } }
		public bool CanGoForward { get { return false; } }
		public int HistoryCount { get { return 0; } }

		public event AlertEventHandler Alert;
		public event ContextMenuEventHandler ContextMenuShown;
		public event CreateNewWindowEventHandler CreateNewWindow;
		public event EventHandler Focus;
		public event NodeEventHandler KeyDown, KeyPress, KeyUp, MouseClick, MouseDoubleClick, MouseDown, MouseEnter, MouseLeave, MouseMove, MouseUp;
		public event LoadCommitedEventHandler LoadCommited;
		public event LoadFinishedEventHandler LoadFinished;
		public event LoadStartedEventHandler LoadStarted;
		public event NavigationRequestedEventHandler NavigationRequested;
		public event ProgressChangedEventHandler ProgressChanged;
		public event SecurityChangedEventHandler SecurityChanged;
		public event StatusChangedEventHandler StatusChanged;
	}
}
