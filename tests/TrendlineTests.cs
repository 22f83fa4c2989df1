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
	}
}
