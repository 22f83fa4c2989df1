using System.Diagnostics;
using System.IO;
using Xunit;

namespace EW.Tests
{
	/// <summary>
	/// Templates from a Git working folder (the GitPath setting)
	/// </summary>
	public class GitTemplateTests
	{
		private static void Git(string folder, string arguments)
		{
			ProcessStartInfo psi = new ProcessStartInfo("git", arguments);
			psi.WorkingDirectory = folder;
			psi.UseShellExecute = false;
			using (Process p = Process.Start(psi))
				p.WaitForExit();
		}

		[Fact]
		public void GitWorkingFolderTemplateCopiesOnlyWhatChanged()
		{
			Fixture f = new Fixture();
			f.WriteStandardTemplate();
			string git = Path.Combine(f.Work, "git");
			string source = Path.Combine(git, "Template", f.TemplateName);
			Directory.CreateDirectory(Path.GetDirectoryName(source));
			Directory.Move(f.TemplateSource, source);
			Git(git, "init -q");
			Git(git, "add -A");
			Git(git, "-c user.name=t -c user.email=t@t commit -q -m first");
			Fixture.SetSetting("GitPath", git);
			try
			{
				Assert.Contains("All files generated.", f.Generate());
				Assert.StartsWith("HEADER", f.Output("orderslist.txt"));

				// One template file changes and is committed; an unchanged one is marked in the copy
				File.AppendAllText(Path.Combine(f.TemplateFolder("Script"), "view.txt"), " kept");
				File.WriteAllText(Path.Combine(source, "header.txt"), "NEW HEADER\n");
				Git(git, "-c user.name=t -c user.email=t@t commit -q -a -m second");

				Assert.Contains("All files generated.", f.Generate());
				Assert.StartsWith("NEW HEADER", f.Output("orderslist.txt"));
				Assert.Equal("View of customers kept", f.Output("customersview.txt"));
			}
			finally
			{
				// Later runs take their templates from zips again
				Fixture.ResetSettings();
			}
		}
	}
}
