/*
 * Each test runs Launcher.exe as a separate mono process and checks what it leaves behind. That
 * means the Model processes it starts, their switches read from /proc, and marker text in the
 * captured output. EndModels must run before a test ends, because ModelStartedWith and the Single
 * check expect exactly one Model at a time.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace LorneRex {
	public class LauncherTests {
		static readonly string Folder = System.AppDomain.CurrentDomain.BaseDirectory;

		// Runs Launcher.exe as a browser would; its output and Model's, which shares it, go to output.
		static Process Launch(StringBuilder output, params string[] args) {
			// Only the executable path is quoted, so each argument must itself contain no spaces.
			var info = new ProcessStartInfo("mono", "\"" + Path.Combine(Folder, "Launcher.exe") + "\" " + string.Join(" ", args)) {
				UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			// This selects the webkit engine, so a navigation becomes a plain HTTP GET that the
			// test can see in Model's output.
			info.EnvironmentVariables["MONO_BROWSER_ENGINE"] = "webkit";
			var p = new Process { StartInfo = info };
			// Output and error lines arrive on separate threads, so appends and Text share one
			// lock. The final null Data at end of stream adds an empty line.
			DataReceivedEventHandler add = (s, e) => { lock(output) output.AppendLine(e.Data); };
			p.OutputDataReceived += add;
			p.ErrorDataReceived += add;
			p.Start();
			p.BeginOutputReadLine();
			p.BeginErrorReadLine();
			return p;
		}

		static string Text(StringBuilder output) { lock(output) return output.ToString(); }

		static void EndModels() {
			// Ids are collected first. Waiting until each id disappears keeps a dying Model from
			// being counted by the next test.
			foreach(var id in Process.GetProcessesByName("Model").Select(m => m.Id).ToList()) {
				Process.GetProcessById(id).Kill();
				while(Process.GetProcesses().Any(m => m.Id == id)) Thread.Sleep(100);
			}
		}

		// The one running Model, after checking the switches it was started with.
		static Process ModelStartedWith(string switches) {
			var model = Process.GetProcessesByName("Model").Single();
			// Linux /proc cmdline separates arguments with NUL and ends with one. For example,
			// alice and acme give "...Model.exe\0-user=alice\0-firm=acme\0".
			Assert.EndsWith("Model.exe\0" + switches, File.ReadAllText("/proc/" + model.Id + "/cmdline"));
			return model;
		}

		[Fact]
		public void BadInputGetsAMessage() {
			foreach(var args in new[] { new string[0], new[] { "raldevan://nowhere/x" }, new[] { "raldevan://raldevan_launcher/bogus" } }) {
				var output = new StringBuilder();
				var p = Launch(output, args);
				// False here means the process was still running after four seconds.
				Assert.False(p.WaitForExit(4000)); // waits at its message box
				p.Kill();
				p.WaitForExit();
				Assert.DoesNotContain("Starting Process", Text(output));
				Assert.DoesNotContain("Exception", Text(output));
			}
		}

		[Fact]
		public void StartPassesUserAndFirmToModel() {
			var output = new StringBuilder();
			Assert.True(Launch(output, "raldevan://raldevan_launcher/startmodel/alice/acme").WaitForExit(10000));
			ModelStartedWith("-user=alice\0-firm=acme\0");
			EndModels();
		}

		[Fact]
		public void FocusReachesOnlyRunningModels() {
			var output = new StringBuilder();
			Launch(output, "elraliamodel://elraliamodel_launcher/startveo").WaitForExit(10000);
			// The focus call comes while a Model is running. The window-call names appear in the
			// output only if that Model was reached.
			Launch(output, "raldevan://raldevan_launcher/focusmodel").WaitForExit(10000);
			EndModels();
			Assert.Contains("IsIconic", Text(output));
			Assert.Contains("SetForegroundWindow", Text(output));
			output.Clear();
			// This runs after EndModels, so with no Model running, no window call should appear.
			Assert.True(Launch(output, "raldevan://raldevan_launcher/focusveo").WaitForExit(10000));
			Assert.DoesNotContain("IsIconic", Text(output));
		}

		[Fact]
		public void LinkStartsModelAndReachesIt() {
			var output = new StringBuilder();
			// The long timeout covers starting Model before the link request reaches it.
			Assert.True(Launch(output, "raldevan://raldevan_link/open/42").WaitForExit(90000));
			EndModels();
			Assert.Contains("GET /raldevan_link/open/42 ", Text(output));
		}

		[Fact]
		public void LinkWithUserFirmAndItem() {
			var output = new StringBuilder();
			Assert.True(Launch(output, "raldevan://raldevan_link/bob/firm/9").WaitForExit(90000));
			var model = ModelStartedWith("-user=bob\0-firm=firm\0");
			Assert.Contains("GET /raldevan_link/9 ", Text(output));
			Assert.True(Launch(output, "elraliamodel://model_link/alice/acme/7").WaitForExit(90000));
			// The same id shows the second link reused the running Model instead of starting
			// another.
			Assert.Equal(model.Id, Process.GetProcessesByName("Model").Single().Id);
			EndModels();
			Assert.Contains("GET /model_link/7 ", Text(output));
		}

		[Fact]
		public void SendWebRequestAnswersWhetherModelListens() {
			Launch(new StringBuilder(), "raldevan://raldevan_link/open/1").WaitForExit(90000);
			var output = new StringWriter();
			// This redirects the test process's own console, where SendWebRequest reports its
			// exception.
			System.Console.SetOut(output);
			Assert.True(Launcher.SendWebRequest("http://localhost:8084/raldevan_link/open/2", ""));
			EndModels();
			// With Model gone, nothing listens on 8084, so the request fails and returns false.
			Assert.False(Launcher.SendWebRequest("http://localhost:8084/raldevan_link/open/3", ""));
			Assert.Contains("A WebException has occured", output.ToString());
		}
	}
}
