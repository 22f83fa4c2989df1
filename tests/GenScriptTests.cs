/*
 * Tests GenScript, which writes a driver script named after ProjVar, and RunCacheScript, which
 * runs it and writes pages into Destination. Page names follow the patterns checked here: table
 * plus ofile, table_chart plus ofile, table_field plus ofile, and the database name without its
 * extension plus ofile. Other tests cover dashboard charts, generation list flags, skipping
 * unchanged modules, stops on a missing database or tables, and the control file's version and
 * SHA1 checks.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace EW.Tests
{
	/// <summary>
	/// Generating the driver and running it (AGP.GenScript, AGP.RunCacheScript)
	/// </summary>
	public class GenScriptTests
	{
		private static Fixture StandardFixture()
		{
			Fixture f = new Fixture();
			f.WriteStandardTemplate();
			// _Fields[1] is "name"; it is the only field marked, so the field control writes only
			// customers_namefield.txt.
			f.Gen.Project.DB.TableItem("customers")._Fields[1].FldGenerate = true;
			return f;
		}

		[Fact]
		public void GeneratedDriverWritesEveryPage()
		{
			Fixture f = StandardFixture();
			// The last field of a table has no phrase the language file keeps
			File.WriteAllText(Path.Combine(f.LanguageFolder, "english.xml"),
				"<ew-language id=\"en\" locale=\"en-US\"><global><phrase id=\"hello\" value=\"Hello\"/></global>" +
				"<project><table id=\"orders\"><field id=\"id\"><phrase id=\"FldCaption\" value=\"Id\"/></field><field id=\"amount\"/></table></project></ew-language>");
			Assert.True(f.Gen.GenCheck() > 0, f.Gen.Project.ProjErr);
			string script = f.Gen.GenScript();
			Assert.Equal("", f.Gen.Project.ProjErr);
			Assert.True(File.Exists(script));
			Assert.EndsWith("demo.js", script);

			string output = f.RunScript();

			Assert.Contains("All files generated.", output);
			Assert.Equal("Database shop.db", f.Output("shopinfo.txt"));
			// The template files use \n line ends, while the generated pages compare with \r\n.
			Assert.Equal("HEADER\r\nList of orders (orders)\r\nfield id\r\nfield amount\r\nFOOTER\r\n", f.Output("orderslist.txt"));
			Assert.Equal("HEADER\r\nList of customers (customers)\r\nfield id\r\nfield name\r\nFOOTER\r\n", f.Output("customerslist.txt"));
			Assert.Equal("View of customers", f.Output("customersview.txt"));
			// The view control's cond is false for orders
			Assert.False(File.Exists(Path.Combine(f.Destination, "ordersview.txt")));
			Assert.Equal("Chart sales of customers", f.Output("customers_saleschart.txt"));
			Assert.Equal("Field name of customers", f.Output("customers_namefield.txt"));
			Assert.Equal("Index of orders,customers", f.Output("index.txt"));
			// The copy control puts the assets folder's files into the folder of the images
			// control.
			Assert.Equal("a logo", f.Output(Path.Combine("images", "logo.txt")));
			Assert.Contains("customers: id, name", f.Output("projectinfo.txt"));
			string language = f.Output("english.json");
			Assert.Contains("\"hello\": \"Hello\"", language);
			Assert.Contains("\"fields\": {\"id\": {\"caption\": \"Id\"}}", language);
		}

		[Fact]
		public void DashboardChartMakesItsSourceChartCurrent()
		{
			// The dashboard chart points at customers.sales; after the run that chart is current
			// on customers even though visits was added later.
			Fixture f = StandardFixture();
			AGPTable customers = f.Gen.Project.DB.TableItem("customers");
			AGPChart visits = new AGPChart();
			visits.ChartName = "visits";
			customers._Charts.Add(visits);
			AGPTable dashboard = f.AddTable("dashboard", "id");
			dashboard.TblReportType = "dashboard";
			AGPChart link = new AGPChart();
			link.ChartName = "link";
			link.ChartSourceTable = "customers";
			link.ChartSourceChart = "sales";
			dashboard._Charts.Add(link);

			f.Generate();

			Assert.Equal("Chart sales of customers", f.Output("customers_saleschart.txt"));
			Assert.Equal("sales", customers.CurrentChartItem.ChartName);
		}

		[Fact]
		public void GenerationListTicksDecidePages()
		{
			Fixture f = StandardFixture();
			AGPTable orders = f.Gen.Project.DB.TableItem("orders");
			// TblGenList holds "control=flag": 0 skips the page, 3 writes it without header and
			// footer, and 1 writes it in full. Each Generate runs GenCheck again, so the new value
			// is read.
			orders.TblGenList = "list=0";
			f.Generate();
			Assert.False(File.Exists(Path.Combine(f.Destination, "orderslist.txt")));
			Assert.True(File.Exists(Path.Combine(f.Destination, "customerslist.txt")));

			// Flag 3: generated, without its header and footer
			orders.TblGenList = "list=3";
			f.Generate();
			Assert.Equal("List of orders (orders)\r\nfield id\r\nfield amount\r\n", f.Output("orderslist.txt"));

			orders.TblGenList = "list=1";
			f.Generate();
			Assert.StartsWith("HEADER", f.Output("orderslist.txt"));
		}

		[Fact]
		public void UnchangedSecondRunRewritesNoModule()
		{
			Fixture f = StandardFixture();
			f.Generate();
			// Generated control modules in the cache folder are named ctrl_*.js.
			string[] modules = Directory.GetFiles(f.TemplateFolder("cache"), "ctrl_*.js");
			Assert.NotEmpty(modules);
			DateTime[] before = modules.Select(File.GetLastWriteTimeUtc).ToArray();
			// The pause makes a rewrite in the second run show up as a different write time.
			Thread.Sleep(1100);

			f.Generate();

			Assert.Equal(before, modules.Select(File.GetLastWriteTimeUtc).ToArray());
		}

		[Fact]
		public void GenScriptStopsOnMissingDatabaseOrTables()
		{
			Fixture f = StandardFixture();
			AGPDatabase db = f.Gen.Project.DB;
			f.Gen.Project.DB = null;
			// The missing database is reported before the empty table list, and each stop returns
			// an empty path.
			Assert.Equal("", f.Gen.GenScript());
			Assert.Equal("Database not loaded. Generation aborted.", f.Gen.Project.ProjErr);

			f.Gen.Project.DB = db;
			db._Tables.Clear();
			Assert.Equal("", f.Gen.GenScript());
			Assert.Equal("No tables found in the Database. Generation aborted.", f.Gen.Project.ProjErr);
		}

		[Fact]
		public void ControlFileVersionAndSha1AreChecked()
		{
			Fixture f = StandardFixture();
			f.WriteStandardTemplate("9.0.0");
			// A newer version still passes GenCheck; it is GenScript that stops.
			Assert.True(f.Gen.GenCheck() > 0, f.Gen.Project.ProjErr);
			Assert.Equal("", f.Gen.GenScript());
			Assert.Contains("Template version (9.0.0) newer than software version (1.0.0)", f.Gen.Project.ProjErr);

			// The zip changed since the last unpack, so GenCheck asks again and Overwrite is
			// needed for the new version to be read.
			Fixture.Answer("Overwrite");
			f.WriteStandardTemplate("0.9.0");
			Assert.True(f.Gen.GenCheck() > 0, f.Gen.Project.ProjErr);
			Assert.Equal("", f.Gen.GenScript());
			Assert.Contains("Template version (0.9.0) older than minimum required (1.0.0)", f.Gen.Project.ProjErr);

			Fixture.Answer("Overwrite");
			// No template files and a sha1 that is not the controls' hash; this time GenCheck
			// itself stops.
			f.WriteTemplate(Fixture.StandardControls, "1.0.0", new System.Collections.Generic.Dictionary<string, string>(), "0000");
			Assert.Equal(0, f.Gen.GenCheck());
			Assert.Contains("Control file is invalid", f.Gen.Project.ProjErr);
		}
	}
}
