/*
 * Tests AGP.GenCheck, the step that prepares a run. It checks the destination, the template zip
 * and the language file, unpacks the zip into the template's Script folder, writes cache files,
 * and builds control lists for the project, each table and each chart. A positive result means
 * success and 0 means a stop, with the reason in ProjErr. The last test uses Fixture.Answer to
 * reply to the question asked when the zip differs from the unpacked copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace EW.Tests
{
	/// <summary>
	/// Preparing a generation run (AGP.GenCheck)
	/// </summary>
	public class GenCheckTests
	{
		[Fact]
		public void GenCheckUnpacksTemplateAndBuildsGenerationLists()
		{
			Fixture f = new Fixture();
			f.WriteStandardTemplate();

			Assert.True(f.Gen.GenCheck() > 0, f.Gen.Project.ProjErr);

			Assert.Equal("", f.Gen.Project.ProjErr);
			Assert.True(File.Exists(Path.Combine(f.TemplateFolder("Script"), "control.xml")));
			Assert.True(File.Exists(Path.Combine(f.TemplateFolder("Script"), "list.txt")));
			Assert.True(File.Exists(Path.Combine(f.TemplateFolder("cache"), "syscode.js")));
			// The cache JSON is named after ProjVar ("demo") and holds the tables.
			Assert.Contains("\"orders\"", File.ReadAllText(Path.Combine(f.TemplateFolder("cache"), "demo.json")));
			AGPTable orders = f.Gen.Project.DB.TableItem("orders");
			AGPTable customers = f.Gen.Project.DB.TableItem("customers");
			Assert.True(orders.ControlList.ItemExist("list"));
			// The view control's cond is false for orders
			Assert.False(orders.ControlList.ItemExist("view"));
			Assert.True(customers.ControlList.ItemExist("list"));
			Assert.True(customers.ControlList.ItemExist("view"));
			// ItemFn joins the table name, ofile and oext: "customers" + "list" + ".txt".
			Assert.Equal("customerslist.txt", customers.ControlList.Item("list").ItemFn);
			// Chart controls are listed on the chart item, not on its table.
			Assert.True(customers.ChartItem("sales").ControlList.ItemExist("chart"));
			// A control of type "other" lands in the project's own list.
			Assert.True(f.Gen.Project.ControlList.ItemExist("index"));
		}

		[Fact]
		public void CustomPageHasHeaderAndFooterOnlyForIncludedPhpTables()
		{
			Fixture f = new Fixture();
			// A table control with no header or footer sessions of its own.
			f.WriteTemplate("<control id=\"custom\" type=\"table\" ofile=\"page\" oext=\"txt\"><session type=\"include\" value=\"body\" ifile=\"page.txt\"/></control>",
				"1.0.0", new Dictionary<string, string> { { "page.txt", "Page" } });
			// Both tables include files, but only the one whose name ends in ".PHP" gets a header
			// and footer; the upper-case extension still counts.
			AGPTable shortName = f.AddTable("cat", "id");
			shortName.IncludeFiles = true;
			AGPTable php = f.AddTable("home.PHP", "id");
			php.IncludeFiles = true;

			Assert.True(f.Gen.GenCheck() > 0, f.Gen.Project.ProjErr);

			Assert.False(shortName.ControlList.Item("custom").ItemHasHeaderFooter);
			Assert.True(php.ControlList.Item("custom").ItemHasHeaderFooter);
		}

		[Fact]
		public void GenCheckStopsOnMissingInput()
		{
			Fixture f = new Fixture();
			f.WriteStandardTemplate();
			// With only the destination empty, that is the reason given; the second check reports
			// the template by file name, not full path.
			f.Gen.Project.Destination = "";
			Assert.Equal(0, f.Gen.GenCheck());
			Assert.Equal("Destination folder is empty. Please check.", f.Gen.Project.ProjErr);

			f.Gen.Project.Destination = f.Destination;
			f.Gen.Project.Template = Path.Combine(f.Work, "missing.zip");
			Assert.Equal(0, f.Gen.GenCheck());
			Assert.Equal("Template file missing.zip not found! Generation aborted!", f.Gen.Project.ProjErr);
		}

		[Fact]
		public void GenCheckStopsWhenNoLanguageFileLoads()
		{
			Fixture f = new Fixture();
			f.WriteStandardTemplate();
			// No french.xml exists in LanguageFolder.
			f.Gen.Project.DefaultLanguageFile = "french.xml";

			Assert.Equal(0, f.Gen.GenCheck());
			Assert.Contains("Error in loading the language file 'french.xml'", f.Gen.Project.ProjErr);
		}

		[Fact]
		public void ChangedTemplateAsksToKeepOrOverwrite()
		{
			Fixture f = new Fixture();
			f.WriteStandardTemplate();
			// The first GenCheck unpacks without a question, because this TemplateName's Script
			// folder is new.
			Assert.True(f.Gen.GenCheck() > 0, f.Gen.Project.ProjErr);
			string list = Path.Combine(f.TemplateFolder("Script"), "list.txt");
			Assert.DoesNotContain("changed", File.ReadAllText(list));

			// The zip changes: Keep leaves the unpacked folder as it was
			File.WriteAllText(Path.Combine(f.TemplateSource, "list.txt"), "changed <%= TABLE.TblName %>");
			// Zip repacks TemplateSource, which WriteStandardTemplate left in place.
			f.Zip();
			// Answer has to be scheduled before GenCheck, since the modal question blocks GenCheck
			// until a button is pressed.
			Fixture.Answer("Keep");
			Assert.True(f.Gen.GenCheck() > 0, f.Gen.Project.ProjErr);
			Assert.DoesNotContain("changed", File.ReadAllText(list));

			// Asked again, Overwrite unpacks the new zip
			Fixture.Answer("Overwrite");
			Assert.True(f.Gen.GenCheck() > 0, f.Gen.Project.ProjErr);
			Assert.Contains("changed", File.ReadAllText(list));
		}
	}
}
