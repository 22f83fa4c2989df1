namespace EW
{
	/// <summary>
	/// One menu item of the project, holding the values AGPMenus.AddMenu takes
	/// </summary>
	public class AGPMenu
	{
		/// <summary>
		/// Menu ID (1 or more, unique in the project)
		/// </summary>
		public int MenuId { get; set; }

		/// <summary>
		/// Menu text
		/// </summary>
		public string MenuText { get; set; } = string.Empty;

		/// <summary>
		/// Parent menu ID (-1 for a root item, -2 for an invisible item)
		/// </summary>
		public int MenuParentId { get; set; } = -1;

		/// <summary>
		/// Menu group / URL menu
		/// </summary>
		public bool MenuGroup { get; set; }

		/// <summary>
		/// Source: the table name of a TABLE menu, the source table of a URL menu
		/// </summary>
		public string MenuSource { get; set; } = string.Empty;

		/// <summary>
		/// URL of a URL menu (in encrypted form)
		/// </summary>
		public string MenuExtUrl { get; set; } = string.Empty;

		/// <summary>
		/// Allow anonymous users (0, 1, 2 or 3)
		/// </summary>
		public int MenuAnonymous { get; set; }

		/// <summary>
		/// Allowed user roles separated by ";"
		/// </summary>
		public string MenuSecurity { get; set; } = string.Empty;

		/// <summary>
		/// Custom menu URL
		/// </summary>
		public string MenuUrl { get; set; } = string.Empty;

		/// <summary>
		/// Menu type ("LI", "LE", "TABLE", "URL", "HTML", "DASHBOARD")
		/// </summary>
		public string MenuType { get; set; } = string.Empty;

		/// <summary>
		/// Use default menu URL?
		/// </summary>
		public bool MenuCustomUrl { get; set; }

		/// <summary>
		/// Menu indent level (0 for root)
		/// </summary>
		public int MenuLevel { get; set; }

		/// <summary>
		/// Show this menu?
		/// </summary>
		public bool MenuShow { get; set; } = true;

		/// <summary>
		/// Display order (the project's menus are sorted by it)
		/// </summary>
		public int MenuDisplayOrder { get; set; }
	}
}
