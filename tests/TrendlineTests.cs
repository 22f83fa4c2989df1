/*
 * Tests AGPTrendlines on the chart that SetTableItem and SetChartItem make current, which
 * Gen.Trendlines then returns. The tests cover adding, renaming, and deleting by name or sequence,
 * renumbering after a delete, refusing duplicates and missing names, the default thickness from
 * the Trendline registry key, and reading serialized values back under a different culture.
 */
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using Microsoft.Win32;
using Xunit;

namespace EW.Tests
{
	/// <summary>
	/// The trendline API (AGPTrendlines) and trendline defaults
	/// </summary>
	public class TrendlineTests
	{
		private static AGPTrendlines CurrentChartTrendlines(Fixture f)
		{
			// The table is made current first, because SetChartItem is called on CurrentTableItem.
			f.Gen.Project.DB.SetTableItem("customers");
			f.Gen.Project.DB.CurrentTableItem.SetChartItem("sales");
			return f.Gen.Trendlines;
		}

		[Fact]
		public void TrendlinesAreAddedRenamedAndDeleted()
		{
			Fixture f = new Fixture();
			AGPTrendlines trendlines = CurrentChartTrendlines(f);
			Assert.True(trendlines.Add("low"));
			Assert.True(trendlines.Add("mid"));
			Assert.True(trendlines.Add("high"));
			Assert.Equal(3, trendlines.Count());
			Assert.True(trendlines.Change("mid", "middle"));
			Assert.Equal("middle", trendlines.Seq(2).TrendName);

			Assert.True(trendlines.Delete("low"));
			// Deleting "low" (seq 1) moves middle from 2 to 1 and high from 3 to 2, so Delete(2)
			// then removes high.
			Assert.Equal(1, trendlines.Item("middle").TrendSeq);
			Assert.True(trendlines.Delete(2));
			Assert.Equal(1, trendlines.Count());
			Assert.True(trendlines.TrendExist("middle"));
			Assert.False(trendlines.TrendExist(2));
		}

		[Fact]
		public void TrendlineRulesAndDefaults()
		{
			Fixture f = new Fixture();
			// The Trendline key is written after the fixture's reset and before Add, and Add takes
			// 3 from it as the thickness.
			using (RegistryKey k = Registry.CurrentUser.CreateSubKey("Software\\AGP\\Settings\\Trendline"))
				k.SetValue("TrendThickness", 3, RegistryValueKind.DWord);
			AGPTrendlines trendlines = CurrentChartTrendlines(f);
			Assert.True(trendlines.Add("goal"));
			Assert.Equal(3, trendlines.Item(1).TrendThickness);
			Assert.Equal("goal", trendlines.curName);
			Assert.Equal(1, trendlines.curSeq);

			Assert.False(trendlines.Add("goal"));
			Assert.False(trendlines.Delete("none"));
			Assert.False(trendlines.Change("none", "other"));
		}

		[Fact]
		public void TrendlineValuesLoadUnderAnotherCulture()
		{
			new Fixture();
			CultureInfo saved = Thread.CurrentThread.CurrentCulture;
			XmlSerializer serializer = new XmlSerializer(typeof(AGPTrendline));
			AGPTrendline trendline = new AGPTrendline();
			trendline.TrendStartValue = 1.5;
			trendline.TrendEndValue = 2.25;
			StringWriter xml = new StringWriter();
			try
			{
				// Written under de-DE, where the decimal separator is a comma, and read under
				// en-US; equal values show the XML does not follow the current culture. finally
				// restores the thread's culture.
				Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
				serializer.Serialize(xml, trendline);
				Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
				AGPTrendline loaded = (AGPTrendline)serializer.Deserialize(new StringReader(xml.ToString()));
				Assert.Equal(1.5, loaded.TrendStartValue);
				Assert.Equal(2.25, loaded.TrendEndValue);
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = saved;
			}
		}
	}
}
