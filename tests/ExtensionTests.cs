/*
 * Checks how extensions and view templates take part in a generation run. Each test starts from
 * the standard template, writes an extension's control.xml and files into a source folder, zips
 * them into an extension folder beside a descriptor XML that names the zip, and gets back an
 * AGPExtension for the project. The first test generates and checks the files that extensions add,
 * change or extend. The other two break an installed extension after a passing GenCheck and set
 * the answer before each GenScript call.
 */
using System.IO;
using System.IO.Compression;
using Xunit;

namespace EW.Tests
{
	/// <summary>
	/// Extensions and view templates in a generation run
	/// </summary>
	public class ExtensionTests
	{
		/// <summary>
		/// A new "extra" control writing extra.txt, a change to "list" that adds a banner session
		/// after "header" and deletes "footer", and a new body file for "view".
		/// </summary>
		private static readonly string MyExtensionControls =
			"<template>" +
			"<control id=\"extra\" type=\"other\" ofile=\"extra\" oext=\"txt\"><session type=\"include\" value=\"body\" ifile=\"extra.txt\"/></control>" +
			"<control id=\"list\" tagext=\"main\">" +
			"<session type=\"include\" value=\"banner\" ifile=\"banner.txt\" action=\"add\" loc=\"header\" loctype=\"after\"/>" +
			"<session value=\"footer\" action=\"delete\"/></control>" +
			"<control id=\"view\"><session value=\"body\" ifile=\"view2.txt\" action=\"change\"/></control>" +
			"</template>";

		// Installs an extension (its XML and zip) in the extension folder, for the project to add
		private static AGPExtension Install(Fixture f, string folder, string name, string type, string controls, params string[] files)
		{
			string source = Path.Combine(f.Work, "src_" + name);
			Directory.CreateDirectory(source);
			File.WriteAllText(Path.Combine(source, "control.xml"), controls);
			// files holds pairs: each even index is a file name and the index after it is that
			// file's content.
			for (int i = 0; i < files.Length; i += 2)
				File.WriteAllText(Path.Combine(source, files[i]), files[i + 1]);
			Directory.CreateDirectory(folder);
			// The zip and descriptor take the lowercased name ("MyView" gives myview.zip), and
			// Template and XmlFile below point at those same names.
			ZipFile.CreateFromDirectory(source, Path.Combine(folder, name.ToLowerInvariant() + ".zip"));
			File.WriteAllText(Path.Combine(folder, name.ToLowerInvariant() + ".xml"), "<extension type=\"" + type + "\"><file>" + name.ToLowerInvariant() + ".zip</file></extension>");
			AGPExtension e = new AGPExtension();
			e.Name = name;
			e.Enabled = true;
			e.Template = name.ToLowerInvariant() + ".zip";
			e.XmlFile = name.ToLowerInvariant() + ".xml";
			return e;
		}

		private static Fixture WithExtension(string controls)
		{
			Fixture f = new Fixture();
			f.WriteStandardTemplate();
			string folder = Path.Combine(f.Work, "extensions");
			Fixture.SetSetting("ExtensionFolder", folder);
			AGPExtension e = Install(f, folder, "myext", "ui", controls, "banner.txt", "BANNER\n", "extra.txt", "Extra page", "view2.txt", "Changed view of <%= TABLE.TblName %>");
			f.Gen.Project._Extensions.Add(e);
			return f;
		}

		[Fact]
		public void ExtensionsAndViewTemplatesMergeIntoTheRun()
		{
			Fixture f = WithExtension(MyExtensionControls);
			string folder = Path.Combine(f.Work, "extensions");
			f.Gen.Project._Extensions.Add(Install(f, folder, "otherext", "ui", "<template/>", "x.txt", "x"));
			// MyView goes into the views subfolder and is not added to the project; only the
			// field's FldViewTemplate id points at it.
			Install(f, Path.Combine(folder, "views"), "MyView", "view",
				"<template><control id=\"viewpage\" type=\"other\" ofile=\"viewpage\" oext=\"txt\"><session type=\"include\" value=\"body\" ifile=\"viewpage.txt\"/></control></template>",
				"viewpage.txt", "View template page");
			f.Gen.Project.DB.TableItem("orders")._Fields[0].FldViewTemplate = "{\"id\":\"MyView\"}";

			string output = f.Generate();

			Assert.Contains("All files generated.", output);
			Assert.Equal("Extra page", f.Output("extra.txt"));
			// BANNER directly after HEADER and no footer line after the fields show the add and
			// delete sessions of "list" at work.
			Assert.Equal("HEADER\r\nBANNER\r\nList of orders (orders)\r\nfield id\r\nfield amount\r\n", f.Output("orderslist.txt"));
			Assert.Equal("Changed view of customers", f.Output("customersview.txt"));
			Assert.Equal("View template page", f.Output("viewpage.txt"));
			Assert.True(f.Gen.Extensions.Item("MyView").IsViewTemplate);
			Assert.True(f.Gen.Extensions.Item("myext").Enabled);
			// One enabled extension of each type stays on
			Assert.False(f.Gen.Extensions.Item("otherext").Enabled);
		}

		[Fact]
		public void MissingExtensionZipAsksToDeleteIgnoreOrCancel()
		{
			Fixture f = WithExtension(MyExtensionControls);
			// The run must pass its check while the zip still exists; ProjErr is shown if it
			// fails.
			Assert.True(f.Gen.GenCheck() > 0, f.Gen.Project.ProjErr);
			File.Delete(Path.Combine(f.Work, "extensions", "myext.zip"));

			Fixture.Answer("Cancel");
			Assert.Equal("", f.Gen.GenScript());
			Assert.Equal("Error in loading the 'myext' extension. Generation aborted.", f.Gen.Project.ProjErr);

			Fixture.Answer("Ignore");
			f.Gen.GenScript();
			Assert.False(f.Gen.Extensions.Item("myext").Enabled);

			// Enabled again so the Delete run meets the same missing zip.
			f.Gen.Extensions.Item("myext").Enabled = true;
			Fixture.Answer("Delete");
			f.Gen.GenScript();
			Assert.False(f.Gen.Project.ExtensionExist("myext"));
		}

		[Fact]
		public void UnreadableExtensionControlFileAsksToContinue()
		{
			// Cut off inside a tag, so the control file is not well-formed XML.
			Fixture f = WithExtension("<template><broken");
			Assert.True(f.Gen.GenCheck() > 0, f.Gen.Project.ProjErr);

			// Answering "No" is expected to abort the run with an empty script.
			Fixture.Answer("No");
			Assert.Equal("", f.Gen.GenScript());
			Assert.Equal("Error in loading extensions. Generation aborted.", f.Gen.Project.ProjErr);
		}
	}
}
