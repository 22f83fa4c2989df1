/*
 * Tests how table names become variable names, QuoteChr's quote for each database type, and the
 * error from a missing keyword file. Reserved words get a leading underscore, and names that clash
 * are made unique with a numeric suffix during generation.
 */
using System.IO;
using Xunit;

namespace EW.Tests
{
	/// <summary>
	/// Reserved words and unique variable names
	/// </summary>
	public class KeywordTests
	{
		[Fact]
		public void ReservedWordsAndClashingNamesGetUniqueVariables()
		{
			Fixture f = new Fixture();
			string keywords = Path.Combine(f.Work, "keywords.xml");
			File.WriteAllText(keywords, "<keywords><keyword lang=\"js\"/><keyword value=\"class\"/></keywords>");
			Assert.True(f.Gen.Project.Keyword.Load(keywords));
			f.WriteStandardTemplate();

			// "class" is listed in the keyword file, so its variable gets a leading underscore.
			Assert.Equal("_class", f.AddTable("class", "id").TblVar);
			Assert.Equal("my2Dtable", f.AddTable("my-table", "id").TblVar);
			AGPTable first = f.AddTable("a b", "id");
			AGPTable second = f.AddTable("a_b", "id");
			// Before generation both names map to a_b; generation renames the later table to
			// a_b_1.
			Assert.Equal(first.TblVar, second.TblVar);

			f.Generate();

			Assert.Equal("a_b", first.TblVar);
			Assert.Equal("a_b_1", second.TblVar);
			Assert.StartsWith("HEADER\r\nList of a b", f.Output("a_blist.txt"));
			Assert.StartsWith("HEADER\r\nList of a_b", f.Output("a_b_1list.txt"));
		}

		[Fact]
		public void QuoteCharacterFollowsDatabaseType()
		{
			new Fixture();
			// An empty or missing type means MySQL
			Assert.Equal("`", AGPVars.QuoteChr("", ""));
			// Null is treated like an empty type.
			Assert.Equal("`", AGPVars.QuoteChr(null, null));
			Assert.Equal("\"", AGPVars.QuoteChr("PostgreSQL", ""));
			Assert.Equal("", AGPVars.QuoteChr("SQLite", ""));
			// With "JDBC" as the second argument, MySQL gives "NA".
			Assert.Equal("NA", AGPVars.QuoteChr("MySQL", "JDBC"));
		}

		[Fact]
		public void MissingKeywordFileSetsTheProjectError()
		{
			Fixture f = new Fixture();
			Assert.False(f.Gen.Project.Keyword.Load(Path.Combine(f.Work, "none.xml")));
			Assert.Equal("Load keyword file none.xml failed.", f.Gen.Project.ProjErr);
		}
	}
}
