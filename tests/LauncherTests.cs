using System.Diagnostics;
using System.IO;
using Xunit;

namespace LorneRex {
	public class LauncherTests {
		static readonly string Folder = System.AppDomain.CurrentDomain.BaseDirectory;

		static Process Launch(params string[] args) {
			var info = new ProcessStartInfo("mono", "\"" + Path.Combine(Folder, "Launcher.exe") + "\" " + string.Join(" ", args)) {
				UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			return Process.Start(info);
		}

		[Fact]
		public void BadInputGetsAMessage() {
			foreach(var args in new[] { new string[0], new[] { "raldevan://nowhere/x" }, new[] { "raldevan://raldevan_launcher/bogus" } }) {
				var p = Launch(args);
				Assert.False(p.WaitForExit(4000)); // waits at its message box
				p.Kill();
				Assert.DoesNotContain("Starting Process", p.StandardOutput.ReadToEnd());
				Assert.DoesNotContain("Exception", p.StandardError.ReadToEnd());
			}
		}
	}
}
