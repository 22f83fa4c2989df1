using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Microsoft.Win32;

namespace EW.Example
{
	/// <summary>
	/// The host's part: a small project filled in code, the settings, the template zip, and a
	/// generation run into the destination folder given on the command line
	/// </summary>
	internal static class Program
	{
		private static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.WriteLine("Usage: Example.exe <destination folder>");
				return 2;
			}
			string here = AppDomain.CurrentDomain.BaseDirectory;
			string destination = Path.GetFullPath(args[0]);
			AGP gen = new AGP();

			// Settings: the shipped syscode folder and the example's language file
			using (RegistryKey k = Registry.CurrentUser.CreateSubKey("Software\\AGP\\Settings\\General"))
			{
				k.SetValue("syscode", Path.Combine(here, "syscode"));
				k.SetValue("LanguageFolder", here);
			}

			// The template zip, built from the template folder and named by its newest file's time:
			// a changed template is a new one, so the "Template changed" question is not asked in a
			// window that nobody sees
			string source = Path.Combine(here, "template");
			DateTime newest = Directory.GetFiles(source, "*", SearchOption.AllDirectories).Max(f => File.GetLastWriteTime(f));
			string zip = Path.Combine(Path.GetTempPath(), "example" + newest.ToString("yyyyMMddHHmmss") + ".zip");
			if (!File.Exists(zip))
				ZipFile.CreateFromDirectory(source, zip);

			// The project: a database with two tables, their fields and a chart
			AGPProject project = gen.Project;
			project.ProjVar = "example";
			project.Template = zip;
			project.Destination = destination;
			project.DefaultLanguageFile = "english.xml";
			project.DB = new AGPDatabase();
			project.DB.DBName = "shop.db";
			AddTable(project, "orders", "id", "customer", "amount");
			AGPTable customers = AddTable(project, "customers", "id", "name", "city");
			customers._Fields[2].FldGenerate = true;
			AGPChart chart = new AGPChart();
			chart.ChartName = "sales";
			customers._Charts.Add(chart);

			// The generation run
			if (gen.GenCheck() > 0 && gen.GenScript() != "")
				gen.RunCacheScript();
			if (!string.IsNullOrEmpty(project.ProjErr))
			{
				Console.WriteLine(project.ProjErr);
				return 1;
			}
			Console.WriteLine("Files written to " + destination + ":");
			foreach (string file in Directory.GetFiles(destination, "*", SearchOption.AllDirectories).OrderBy(f => f))
				Console.WriteLine("  " + file.Substring(destination.Length + 1));
			return 0;
		}

		private static AGPTable AddTable(AGPProject project, string name, params string[] fields)
		{
			AGPTable table = new AGPTable();
			table.TblName = name;
			foreach (string field in fields)
			{
				AGPField f = new AGPField();
				f.FldName = field;
				table._Fields.Add(f);
			}
			project.DB._Tables.Add(table);
			return table;
		}
	}
}
