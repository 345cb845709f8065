/*
 * Handles a custom-scheme URL passed as the first argument: Main picks a handler from the third
 * '/'-separated segment, the host part. The launcher handler starts Model.exe or focuses its
 * window. The link handler starts Model.exe if it is not running. It then polls local port 8084
 * and sends the URL, rewritten to plain HTTP, to that port. Model.exe is resolved next to this
 * assembly, and optional user and firm segments become quoted command-line switches.
 */
using System;
using System.Reflection;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace LorneRex {
	public class Launcher {
		private const string BaseUri = "http://localhost:8084/";
		private const int MaxRetries = 5;
		private const int RetryInterval = 12000;
        /// <summary>
        /// -1 tells AttachConsole to use the parent process's console, so Console output shows up
        /// when the launcher is run from a shell.
        /// </summary>
        private const int ATTACH_PARENT_PROCESS = -1;
		private const int SW_RESTORE = 9;
		[DllImport("user32.dll")]
		private static extern bool SetForegroundWindow(IntPtr hWnd);
		[DllImport("user32.dll")]
		private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
		[DllImport("user32.dll")]
		private static extern bool IsIconic(IntPtr hWnd);

		[DllImport("kernel32.dll")]
		static extern bool AttachConsole(int dwProcessId); 
		
		[STAThread]
		public static void Main(string[] args) {
            //attempt to grab output from parent process
            AttachConsole(ATTACH_PARENT_PROCESS);

			if(args.Length > 0) {
				switch(args[0].Split('/')[2].ToLower()) {
					case "raldevan_launcher":
                    case "elraliamodel_launcher":
						RALDEVANLauncherCommand(args);
						break;
					case "raldevan_link":
                    case "model_link":
						RALDEVANLinkCommand(args);
						break;
					default:
						MessageBox.Show(String.Format("This is an invalid ElraLia Model URL: {0}", args[0]));
						break;
				}
			} else {
				MessageBox.Show("No ElraLia Model URL defined");
			}
		}

		public static void RALDEVANLauncherCommand(string[] args) {
			var parts = args[0].Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
			string command = parts[2].ToLower();
			string sharedSwitch = "";
			// Only the exact 5-part form carries user and firm; any other count starts Model.exe
			// without switches.
			if(parts.Count() == 5) {
				string user = parts[3];
				string firm = parts[4];
				sharedSwitch = QuoteSwitch("user", user) + " " + QuoteSwitch("firm", firm);
			}
			switch (command) {
				case "startveo":
                case "startmodel":
					if(parts.Count() == 5) {
						StartProcess("Model.exe", sharedSwitch);
					} else {
						StartProcess("Model.exe");
					}
					break;
				case "focusveo":
                case "focusmodel":
					SwitchToProcess("Model"); //only bring window to focus if running
					break;
				default:
					MessageBox.Show(command+" is not a valid ElraLia Model launcher command");
					break;
			}
		}

		public static void RALDEVANLinkCommand(string[] args) {
			var parts = args[0].Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
			for(int i=0;i<parts.Count();i++){Console.WriteLine(parts[i]);}
			string requesturi = "";
			string sharedSwitch = "";
			if(parts.Count() == 5) { //we have user and firm
				requesturi = BaseUri + parts[1] + "/" + parts[4];
				string user = parts[2];
				string firm = parts[3];
				sharedSwitch = " " + QuoteSwitch("user", user) + " " + QuoteSwitch("firm", firm);
			} else {
				requesturi = Regex.Replace(args[0], @"(raldevan|elraliamodel)://", BaseUri);
			}

			//start raldevan if not started
			if(!GetProcess("Model").Any()) {
				if(parts.Count() == 5) {
					Console.WriteLine(sharedSwitch);
					StartProcess("Model.exe", sharedSwitch);
				} else {
					StartProcess("Model.exe");
				}
			}
			
			// This waits at most 5 × 12 s = 60 s for a listener, and the request is sent
			// afterwards whether or not the port opened.
			for(var i=0;!CheckLocalTcpSocket(8084) && i<MaxRetries;i++){
				Console.WriteLine("ElraLia Model Port Not Available will retry again in {0} seconds, {1}/{2} retries left", RetryInterval/1000, i, MaxRetries);
				Thread.Sleep(RetryInterval);
            }

			Console.WriteLine("Sending Request to ElraLia Model: {0}", requesturi);
			SendSimpleRequest(requesturi);
		}

		/// <summary>
		/// Builds "-name=value" in double quotes for the Windows argument parser. Embedded quotes
		/// are removed, and trailing backslashes are doubled so they do not escape the closing
		/// quote, e.g. value a\ yields "-user=a\\".
		/// </summary>
		private static string QuoteSwitch(string name, string value) {
			string clean = (value ?? "").Replace("\"", "");
			int trailing = clean.Length - clean.TrimEnd('\\').Length;
			return "\"-" + name + "=" + clean + new string('\\', trailing) + "\"";
		}

		public static void SwitchToProcess(string appName) {
			// Every process with that name is visited; a minimised window is restored before it is
			// brought forward.
			foreach(Process p in GetProcess(appName)) {
				IntPtr h = p.MainWindowHandle;
		
				if(IsIconic(h))
					ShowWindowAsync(h, SW_RESTORE);

				SetForegroundWindow(h);
			}
		}

		public static IEnumerable<Process> GetProcess(string appName)
		{
            // Retrieve all processes with equivalent names
            return Process.GetProcessesByName(appName);
		}

		public static bool StartProcess(string appFilename) {
			Process proc = new Process();
			// The executable path is built from this assembly's directory, not the working
			// directory, so Model.exe must sit beside the launcher.
			proc.StartInfo.FileName =  Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + appFilename;
			Console.WriteLine("Starting Process: " + proc.StartInfo.FileName);
			return proc.Start();
		}
		
			public static bool StartProcess(string appFilename, string args) {
			Process proc = new Process();
			proc.StartInfo.FileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + appFilename;
			proc.StartInfo.Arguments = args;
			Console.WriteLine("Starting Process: " + proc.StartInfo.FileName);
			return proc.Start();
		}

		public static void SendSimpleRequest(string requesturi) {
			var browser = new System.Windows.Forms.WebBrowser();
			browser.Navigate(requesturi);
            // Main returns right after this call, so the five-second sleep keeps the process alive
            // after the navigation is issued.
            Thread.Sleep(5000);
        }

		/// <summary>
		/// Fetches the same URL twice, first with WebClient and then with WebRequest, and prints
		/// each body. It returns false on any exception, and WebException details go to
		/// LogWebException.
		/// </summary>
		public static bool SendWebRequest(string baseurl, string message) {
			try {
				Console.WriteLine("Sending Raldevan Web Command via WebClient: " + baseurl);
				var wclient = new WebClient();
				Console.WriteLine(wclient.DownloadString(baseurl));

                Console.WriteLine("Sending Raldevan Web Command via WebRequest: " + baseurl);
				WebRequest request = WebRequest.Create(baseurl);
				request.Method = "GET";
				WebResponse response = request.GetResponse();
				Console.WriteLine(((HttpWebResponse)response).StatusDescription);

				using (StreamReader reader = new StreamReader(response.GetResponseStream()))
				Console.WriteLine(reader.ReadToEnd());

				response.Close();
				return true;
			} catch (WebException webex) {
				LogWebException(webex);
				return false;
			} catch (Exception ex) {
				Console.WriteLine("Unhandled Exception in WelroZa.exe: ");
				Console.WriteLine(ex.Message);
				return false;
			}
		}

		/// <summary>
		/// A completed connect means something is listening on the port; the using block closes the
		/// connection at once, and any failure reads as not listening.
		/// </summary>
		private static bool CheckLocalTcpSocket(int port) {
			try {
				using (TcpClient tcpClient = new TcpClient()) {
					tcpClient.Connect(IPAddress.Parse("127.0.0.1"), port);
				}
				return true;
			} catch (Exception) {
			   return false;
			}
		}

		private static void LogWebException(WebException webex) {
			Console.WriteLine("A WebException has occured:");
			Console.WriteLine(webex.ToString());
			// Only a protocol error carries an HTTP response, so the cast to HttpWebResponse is
			// limited to that status.
			if(webex.Status == WebExceptionStatus.ProtocolError) {
				Console.Write("The server returned protocol error ");
				HttpWebResponse response = (HttpWebResponse)webex.Response;
				Console.WriteLine((int)response.StatusCode + " - " + response.StatusCode);
			}
		}
	}
}
