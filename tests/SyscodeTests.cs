/*
 * Tests CreateSyscodeFile, which reads syscode.xml from the folder in the syscode setting and
 * joins the listed fragments between a prefix and a suffix into one script. SyscodeFolder writes a
 * plain fragment and two function fragments, one marked override="1", and Node runs the result to
 * show it executes. The error test covers a fragment that does not close and a SYSCODE setting
 * used without a syscode folder.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace EW.Tests
{
	/// <summary>
	/// Building syscode.js (AGP.CreateSyscodeFile)
	/// </summary>
	public class SyscodeTests
	{
		private static string SyscodeFolder(Fixture f, string plainFragment)
		{
			string folder = Path.Combine(f.Work, "syscode");
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "syscode.xml"),
				"<syscode><file value=\"plain.js\"/>" +
				"<file value=\"greet.js\" function=\"1\" id=\"Greet\" parm=\"who\"/>" +
				"<file value=\"shout.js\" function=\"1\" id=\"Shout\" parm=\"who\" override=\"1\"/></syscode>");
			// The prefix's "<name>({Parameter})" is filled per function, which gives the "//
			// Greet(who)" lines.
			File.WriteAllText(Path.Combine(folder, "syscodeprefix.js"), "var ewOut = \"\"; // <name>({Parameter})");
			File.WriteAllText(Path.Combine(folder, "syscodesuffix.js"),
				"// Fire event for User Code\r\nvar args = { code: ewOut };\r\nreturn args.code;");
			File.WriteAllText(Path.Combine(folder, "plain.js"), plainFragment);
			File.WriteAllText(Path.Combine(folder, "greet.js"), "Hello <%= who %>");
			File.WriteAllText(Path.Combine(folder, "shout.js"), "HEY <%= who.toUpperCase() %>");
			return folder;
		}

		private static string Node(string code)
		{
			// The code goes inside double quotes on the command line, so it must use single quotes
			// only.
			ProcessStartInfo psi = new ProcessStartInfo("node", "-e \"" + code + "\"");
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			using (Process p = Process.Start(psi))
			{
				// Output is read to the end before waiting, so a full pipe cannot block the child
				// process.
				string output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return output.Trim();
			}
		}

		[Fact]
		public void SyscodeFileHoldsCodeAndFunctions()
		{
			Fixture f = new Fixture();
			Fixture.SetSetting("syscode", SyscodeFolder(f, "<% global.plainValue = 42; %>"));
			string target = Path.Combine(f.Work, "syscode.js");

			Assert.True(f.Gen.CreateSyscodeFile(target, true), f.Gen.Project.ProjErr);

			string js = File.ReadAllText(target);
			Assert.Contains("global.plainValue = 42;", js);
			Assert.Contains("Greet: function(who) {", js);
			Assert.Contains("// Greet(who)", js);
			Assert.Contains("// Shout(who)", js);
			// Only the function without override="1" has its user-code part rewritten
			int shout = js.IndexOf("Shout: function");
			// Text before Shout's entry, which is Greet's, has its user-code part replaced by
			// "return ewOut;", while Shout keeps the suffix as written.
			Assert.Contains("return ewOut;", js.Substring(0, shout));
			Assert.Contains("return args.code;", js.Substring(shout));
			// Backslashes become slashes so the path survives inside a JavaScript string;
			// plainValue was set on global, so it can be read after require.
			Assert.Equal("42 Hello you HEY YOU", Node("require('" + target.Replace("\\", "/") + "'); console.log(plainValue, SYS.Greet('you'), SYS.Shout('you'))"));
		}

		[Fact]
		public void SyscodeErrorsAreReported()
		{
			Fixture f = new Fixture();
			string folder = SyscodeFolder(f, "<% var unclosed = 1;");
			string target = Path.Combine(f.Work, "out", "syscode.js");
			Directory.CreateDirectory(Path.GetDirectoryName(target));

			Fixture.SetSetting("syscode", folder);
			Assert.False(f.Gen.CreateSyscodeFile(target, true));
			// The error begins with the failing fragment's file name, and the same text is in a
			// plain.js written next to the target.
			Assert.StartsWith("plain.js: ", f.Gen.Project.ProjErr);
			Assert.Contains(f.Gen.Project.ProjErr, File.ReadAllText(Path.Combine(f.Work, "out", "plain.js")));

			// Without the syscode folder, the SYSCODE setting needs a prefix and a suffix too
			f.Gen.Project.ProjErr = "";
			File.WriteAllText(Path.Combine(folder, "plain.js"), "<% var closed = 1; %>");
			// Clearing syscode makes the SYSCODE setting the source; its folder has syscode.xml,
			// but the prefix and suffix are still reported missing.
			Fixture.SetSetting("syscode", "");
			Fixture.SetSetting("SYSCODE", Path.Combine(folder, "syscode.xml"));
			Assert.False(f.Gen.CreateSyscodeFile(target, true));
			Assert.Equal("Missing syscodeprefix or syscodesuffix.", f.Gen.Project.ProjErr);
		}
	}
}
