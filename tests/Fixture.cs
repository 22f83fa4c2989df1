/*
 * Builds a throwaway generation setup for the tests: a unique temp work folder, an emptied and
 * refilled registry settings key, a language file, a project with two tables and a chart, and a
 * zipped template whose control.xml carries a SHA1 of its controls. The project's Template path
 * points at a zip that only Zip creates, so tests call WriteStandardTemplate or WriteTemplate
 * before GenCheck. Generate runs GenCheck, GenScript and RunCacheScript in that order and returns
 * the captured console output, and Output reads a generated file from the destination. Answer
 * schedules a click on a modal dialog, so a run that asks a question can go on unattended.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using Xunit;

// AGPVars is process-wide state, so the tests run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EW.Tests
{
	/// <summary>
	/// A generation run's input made on disk: a template folder zipped, a language file, a
	/// destination, the settings, and a project of two tables with a chart.
	/// </summary>
	internal class Fixture
	{
		/// <summary>
		/// Unique temp root for the fixture's files; the unpacked template folders are the
		/// exception and live under the personal folder (see TemplateFolder).
		/// </summary>
		internal readonly string Work;
		/// <summary>
		/// Eight random hex characters, so each fixture's zip and its Script and cache folders are
		/// kept apart from every other run's.
		/// </summary>
		internal readonly string TemplateName;
		/// <summary>
		/// Folder that Zip packs into the project's Template; WriteTemplate deletes and rebuilds it
		/// on each call.
		/// </summary>
		internal readonly string TemplateSource;
		internal readonly string Destination;
		internal readonly string LanguageFolder;
		internal readonly AGP Gen;

		internal Fixture()
		{
			Work = Path.Combine(Path.GetTempPath(), "agp_" + Guid.NewGuid().ToString("N"));
			TemplateName = "tpl" + Guid.NewGuid().ToString("N").Substring(0, 8);
			TemplateSource = Path.Combine(Work, "template");
			Destination = Path.Combine(Work, "dest");
			LanguageFolder = Path.Combine(Work, "lang");
			Directory.CreateDirectory(TemplateSource);
			Directory.CreateDirectory(LanguageFolder);
			// The settings are reset before the AGP is built, so no value from an earlier test is
			// under the key when it starts; syscode and LanguageFolder are then set again.
			ResetSettings();
			Gen = new AGP();
			// Points at the installed syscode folder; SyscodeTests replace this value with a
			// folder of their own.
			SetSetting("syscode", Path.Combine(common.GetInstallPath(), "syscode"));
			SetSetting("LanguageFolder", LanguageFolder);
			// A minimal language file with one global phrase; it is the only file in
			// LanguageFolder, so asking for any other name fails to load.
			File.WriteAllText(Path.Combine(LanguageFolder, "english.xml"),
				"<ew-language id=\"en\" locale=\"en-US\"><global><phrase id=\"hello\" value=\"Hello\"/></global></ew-language>");
			AGPProject p = Gen.Project;
			p.ProjVar = "demo";
			// The zip does not exist until Zip runs, which WriteTemplate calls.
			p.Template = Path.Combine(Work, TemplateName + ".zip");
			p.Destination = Destination;
			p.DefaultLanguageFile = "english.xml";
			p.DB = new AGPDatabase();
			p.DB.DBName = "shop.db";
			// Tables are added in this order, which the index page shows as "orders,customers";
			// the chart goes on customers only.
			AddTable("orders", "id", "amount");
			AGPTable t = AddTable("customers", "id", "name");
			AGPChart c = new AGPChart();
			c.ChartName = "sales";
			t._Charts.Add(c);
		}

		// A folder of the run's template under the personal folder: "Script" (unpacked) or "cache"
		internal string TemplateFolder(string name)
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "AGP", "Templates", TemplateName, name);
		}

		/// <summary>
		/// Adds one field per name, in the order given, appends the table to the project database
		/// and returns it so a test can set its flags.
		/// </summary>
		internal AGPTable AddTable(string name, params string[] fields)
		{
			AGPTable t = new AGPTable();
			t.TblName = name;
			foreach (string f in fields)
			{
				AGPField fld = new AGPField();
				fld.FldName = f;
				t._Fields.Add(fld);
			}
			Gen.Project.DB._Tables.Add(t);
			return t;
		}

		internal static void ResetSettings()
		{
			// With false as the second argument, a missing key raises no error, as on a first run;
			// the whole tree goes, General and Trendline included.
			Registry.CurrentUser.DeleteSubKeyTree("Software\\AGP\\Settings", false);
		}

		internal static void SetSetting(string name, string value)
		{
			// CreateSubKey opens the General key, or creates it if needed, and each value is
			// written as a string.
			using (RegistryKey k = Registry.CurrentUser.CreateSubKey("Software\\AGP\\Settings\\General"))
				k.SetValue(name, value);
		}

		// The standard template: every control type the code handles, header and footer sessions
		internal static readonly string StandardControls =
			"<control id=\"images\" type=\"folder\" ofolder=\"images\"/>" +
			"<control id=\"dbinfo\" type=\"db\" ofile=\"info\" oext=\"txt\"><session type=\"include\" value=\"body\" ifile=\"db.txt\"/></control>" +
			"<control id=\"list\" type=\"table\" tagext=\"main\" ofile=\"list\" oext=\"txt\">" +
			"<session type=\"include\" value=\"header\" ifile=\"header.txt\"/>" +
			"<session type=\"include\" value=\"body\" ifile=\"list.txt\"/>" +
			"<session type=\"include\" value=\"footer\" ifile=\"footer.txt\"/></control>" +
			"<control id=\"view\" type=\"table\" ofile=\"view\" oext=\"txt\" cond=\"TABLE.TblName != 'orders'\"><session type=\"include\" value=\"body\" ifile=\"view.txt\"/></control>" +
			"<control id=\"chart\" type=\"chart\" ofile=\"chart\" oext=\"txt\"><session type=\"include\" value=\"body\" ifile=\"chart.txt\"/></control>" +
			"<control id=\"field\" type=\"field\" ofile=\"field\" oext=\"txt\"><session type=\"include\" value=\"body\" ifile=\"field.txt\"/></control>" +
			"<control id=\"index\" type=\"other\" ofile=\"index\" oext=\"txt\"><session type=\"include\" value=\"body\" ifile=\"index.txt\"/></control>" +
			"<control id=\"assets\" type=\"copy\" ifolder=\"assets\" ofolderid=\"images\"/>" +
			"<control id=\"ProjectInfo\" type=\"system\" ofile=\"projectinfo\" oext=\"txt\"/>";

		/// <summary>
		/// Version defaults to 1.0.0; the version tests pass newer and older values. File keys are
		/// relative paths, so "assets/logo.txt" makes a subfolder.
		/// </summary>
		internal void WriteStandardTemplate(string version = "1.0.0")
		{
			WriteTemplate(StandardControls, version, new Dictionary<string, string> {
				{ "db.txt", "Database <%= DB.DBName %>" },
				{ "header.txt", "HEADER\n" },
				{ "list.txt", "List of <%= TABLE.TblName %> (<%= TABLE.TblVar %>)\n<% TABLE._Fields.forEach(function(f) { %>field <%= f.FldName %>\n<% }); %>" },
				{ "footer.txt", "FOOTER\n" },
				{ "view.txt", "View of <%= TABLE.TblName %>" },
				{ "chart.txt", "Chart <%= CHART.ChartName %> of <%= TABLE.TblName %>" },
				{ "field.txt", "Field <%= FIELD.FldName %> of <%= TABLE.TblName %>" },
				{ "index.txt", "Index of <%= DB._Tables.map(function(t) { return t.TblName; }).join(',') %>" },
				{ "assets/logo.txt", "a logo" }
			});
		}

		// Writes control.xml (with its sha1) and the template files, then zips the folder
		internal void WriteTemplate(string controls, string version, Dictionary<string, string> files, string sha1 = null)
		{
			// The folder is deleted first so files from an earlier call do not end up in the new
			// zip.
			if (Directory.Exists(TemplateSource))
				Directory.Delete(TemplateSource, true);
			Directory.CreateDirectory(TemplateSource);
			foreach (KeyValuePair<string, string> f in files)
			{
				string path = Path.Combine(TemplateSource, f.Key);
				// For a top-level key the directory is TemplateSource itself, which already
				// exists.
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllText(path, f.Value);
			}
			WriteControlFile(TemplateSource, controls, version, sha1);
			// Zipping comes last so the archive holds the files and control.xml.
			Zip();
		}

		internal void Zip()
		{
			// ZipFile.CreateFromDirectory fails if the target file exists, hence the delete.
			if (File.Exists(Gen.Project.Template))
				File.Delete(Gen.Project.Template);
			ZipFile.CreateFromDirectory(TemplateSource, Gen.Project.Template);
		}

		internal static void WriteControlFile(string folder, string controls, string version, string sha1 = null)
		{
			// With no sha1 given the real hash is written; a given value is written as it stands,
			// which lets a test produce a control file that fails the check.
			if (sha1 == null)
				sha1 = Sha1(controls);
			File.WriteAllText(Path.Combine(folder, "control.xml"),
				"<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<template version=\"" + version + "\" sha1=\"" + sha1 + "\">\r\n" + controls + "\r\n</template>");
		}

		// The SHA1 of the controls as README defines it: the UTF-8 bytes of each control element's
		// OuterXml, joined in document order
		internal static string Sha1(string controls)
		{
			XmlDocument doc = new XmlDocument();
			// The fragment has several top-level elements, so it needs a root to parse. The hash
			// covers XmlDocument's reserialized OuterXml of the direct control children, not the
			// raw text.
			doc.LoadXml("<template>" + controls + "</template>");
			StringBuilder sb = new StringBuilder();
			foreach (XmlNode n in doc.DocumentElement.SelectNodes("control"))
				sb.Append(n.OuterXml);
			using (SHA1 sha = SHA1.Create())
				return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString())).Select(b => b.ToString("x2")));
		}

		// GenCheck, GenScript and RunCacheScript, as a host calls them; returns what node printed
		internal string Generate()
		{
			// Each message is ProjErr, so a failing assert shows the generator's reason; GenScript
			// returns the script path, and an empty string means it stopped.
			Assert.True(Gen.GenCheck() > 0, Gen.Project.ProjErr);
			Assert.NotEqual("", Gen.GenScript());
			Assert.Equal("", Gen.Project.ProjErr);
			return RunScript();
		}

		internal string RunScript()
		{
			// Console.Out is swapped so anything written to it during RunCacheScript is captured;
			// finally restores it even if the run throws.
			TextWriter saved = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try
			{
				Gen.RunCacheScript();
			}
			finally
			{
				Console.SetOut(saved);
			}
			return output.ToString();
		}

		internal string Output(string file)
		{
			string path = Path.Combine(Destination, file);
			// Checking existence first gives a failure that names the file instead of a
			// FileNotFoundException.
			Assert.True(File.Exists(path), file + " not generated");
			return File.ReadAllText(path);
		}

		// Presses the button of that label on the next question the status window asks
		internal static void Answer(string label)
		{
			// A Windows Forms timer ticks through the message loop, so it still fires while a
			// modal dialog's loop runs; it must be started before the call that shows the dialog.
			// Until a modal form with that button appears it polls every 50 ms, and after the
			// first click it stops, so one call answers one question.
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += (sender, e) => {
				// OpenForms is copied with ToList because the click can close a form and change
				// the collection.
				foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
				{
					Button button = FindButton(form, label);
					if (button != null && form.Modal)
					{
						timer.Stop();
						button.PerformClick();
						return;
					}
				}
			};
			timer.Start();
		}

		private static Button FindButton(Control parent, string label)
		{
			foreach (Control c in parent.Controls)
			{
				// A control that is a Button is compared directly and its children are not
				// searched; any other control is searched depth-first. The first button in control
				// order whose Text equals label exactly is returned.
				Button b = (c as Button) ?? FindButton(c, label);
				if (b != null && b.Text == label)
					return b;
			}
			return null;
		}
	}
}
