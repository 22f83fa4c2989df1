using Xunit;

namespace EW.Tests
{
	/// <summary>
	/// The menu API (AGPMenus)
	/// </summary>
	public class MenuTests
	{
		[Fact]
		public void MenusAreAddedChangedSortedFoundAndDeleted()
		{
			Fixture.ResetSettings();
			new AGP();
			AGPMenus menus = new AGPMenus();
			Assert.True(menus.AddMenu(10, "orders", -1, false, "", "", 0, "", "", "TABLE", false, 0, true, -1));
			Assert.True(menus.AddMenu(-1, "customers", -1, false, "", "", 0, "", "", "TABLE", false, 0, true, -1));
			Assert.True(menus.AddMenu(20, "Report", 10, false, "orders", "report.php", 0, "", "", "URL", false, 1, true, -1));
			Assert.Equal(3, menus.Count());
			Assert.True(menus.MenuHasID(11));
			Assert.Equal(10, menus.GetItemByID(20).MenuParentId);

			Assert.True(menus.ChangeMenu(11, "customers", -1, false, "", "", 0, "", "", "TABLE", false, 0, false, 5));
			Assert.False(menus.GetItemByID(11).MenuShow);
			menus.Sort();
			Assert.Equal("customers", menus.Item(menus.Count()).MenuText);

			Assert.True(menus.MenuHasTable("TABLE", "customers"));
			Assert.Equal(20, menus.GetItemByTableName("URL", "orders").MenuId);
			Assert.False(menus.MenuHasTable("URL", "customers"));
			Assert.False(menus.MenuHasTable("TABLE", "Report"));
		}

		[Fact]
		public void MenuRulesRefuseWhatDoesNotFit()
		{
			Fixture.ResetSettings();
			new AGP();
			AGPMenus menus = new AGPMenus();
			menus.AddMenu(1, "Parent");
			menus.AddMenu(2, "Child", 1);
			menus.AddMenu(3, "Grandchild", 2);
			menus.AddMenu(4, "Other");
			// A taken id, and a change of a missing one
			Assert.False(menus.AddMenu(4, "Again"));
			Assert.False(menus.ChangeMenu(9, "None", -1, false, "", "", 0, "", "", "", false, 0, true, 0));
			// A display order of -1 puts the item first
			Assert.Equal("Other", menus.Item(1).MenuText);

			// A positive id deletes the item alone, a negative one its children too
			Assert.True(menus.DeleteMenu(4));
			Assert.True(menus.DeleteMenu(-1));
			Assert.Equal(0, menus.Count());
			Assert.False(menus.DeleteMenu(1));
		}
	}
}
