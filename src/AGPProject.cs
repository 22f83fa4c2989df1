using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Newtonsoft.Json;

namespace EW
{
	/// <summary>
	/// The project: its database, template, controls, extensions, languages and menus. Its JSON
	/// (public data members) is what the generated driver reads as PROJ.
	/// Menus (see AGPMenus): IDs are 1 or more; AddMenu with ID -1 takes the next free ID (the
	/// highest plus 1, 1 when there are none), any other ID below 1 or an ID that is taken is
	/// refused. A display order d places the item right after d: it gets d + 1 and every other
	/// item at or above d + 1 moves up by one; d of -1 (or less) places it first (it gets 0, or
	/// the lowest order when that is below 0, and the others move up by one). ChangeMenu places
	/// the item this way only when the order differs from its own, so resupplying the current
	/// order leaves it where it is. The list is kept sorted by display order, so MenuItem(i) is
	/// the i-th item in display order. DeleteMenu(id) deletes only that item (its children keep
	/// their parent ID); DeleteMenu(-id) deletes it and all its descendants. TABLE and URL menus
	/// are found by MenuType (any case) and table name: a TABLE menu's text is its table's name,
	/// a URL menu holds its source table in MenuSource.
	/// </summary>
	public class AGPProject
	{
		/// <summary>
		/// A named property value
		/// </summary>
		public class AGProperty
		{
			/// <summary>
			/// Property name
			/// </summary>
			public string Name { get; set; } = string.Empty;

			/// <summary>
			/// Property value
			/// </summary>
			public string Value { get; set; } = string.Empty;
		}

		#region "Props"

		/// <summary>
		/// Project ID (AGP.CheckProjectID sets one when empty)
		/// </summary>
		public string ProjID { get; set; } = string.Empty;

		/// <summary>
		/// Project variable name (names the driver script and its JSON)
		/// </summary>
		public string ProjVar { get; set; } = "project";

		/// <summary>
		/// Database (null until the caller sets one)
		/// </summary>
		public AGPDatabase DB { get; set; }

		/// <summary>
		/// Linked databases
		/// </summary>
		public List<AGPLinkDatabase> LinkDBs { get; set; } = new List<AGPLinkDatabase>();

		/// <summary>
		/// Template zip file (path)
		/// </summary>
		public string Template { get; set; } = string.Empty;

		/// <summary>
		/// Destination folder of the generated files
		/// </summary>
		public string Destination { get; set; } = string.Empty;

		/// <summary>
		/// Application root folder ("~/" output folders are under it; defaults to Destination)
		/// </summary>
		public string AppRootFolder { get; set; } = string.Empty;

		/// <summary>
		/// SQL identifier quoting ("" for automatic, "backquote", "double quote", "none")
		/// </summary>
		public string SQLQuote { get; set; } = string.Empty;

		/// <summary>
		/// Logo file (AGP.SetDefaultLogo fills it from the "Logo" setting when empty)
		/// </summary>
		public string LogoFile { get; set; } = string.Empty;

		/// <summary>
		/// Saved generation list of the project-level pages ("id=flag" pairs joined by commas)
		/// </summary>
		public string OtherGenList { get; set; } = string.Empty;

		/// <summary>
		/// Language file used when the project is not multi-language
		/// </summary>
		public string DefaultLanguageFile { get; set; } = string.Empty;

		/// <summary>
		/// Language files of a multi-language project (comma list)
		/// </summary>
		public string LanguageFiles { get; set; } = string.Empty;

		/// <summary>
		/// Ids of the loaded language files (comma list, set by AGP.GenCheck)
		/// </summary>
		public string LanguageIds { get; set; } = string.Empty;

		/// <summary>
		/// Is the project multi-language?
		/// </summary>
		public bool MultiLanguage { get; set; }

		/// <summary>
		/// Loaded language files
		/// </summary>
		public AGPLanguage Language { get; set; } = new AGPLanguage();

		/// <summary>
		/// Loaded filters
		/// </summary>
		public AGPFilter Filter { get; set; } = new AGPFilter();

		/// <summary>
		/// Loaded code base
		/// </summary>
		public AGPCodeBase CodeBase { get; set; } = new AGPCodeBase();

		/// <summary>
		/// Menus
		/// </summary>
		public List<AGPMenu> Menus { get; set; } = new List<AGPMenu>();

		/// <summary>
		/// Extensions
		/// </summary>
		public AGPExtensions _Extensions { get; set; } = new AGPExtensions();

		/// <summary>
		/// Controls of the template (control.xml plus the merged extensions)
		/// </summary>
		public List<AGPControl> Controls = new List<AGPControl>();

		/// <summary>
		/// Attributes of control.xml's root (e.g. "version")
		/// </summary>
		public Dictionary<string, string> ControlFileMetaData = new Dictionary<string, string>();

		/// <summary>
		/// Reserved words
		/// </summary>
		[JsonIgnore]
		public AGPKeyword Keyword { get; set; } = new AGPKeyword();

		/// <summary>
		/// Generation list of the project-level pages
		/// </summary>
		[JsonIgnore]
		public AGControlItems ControlList { get; } = new AGControlItems();

		/// <summary>
		/// Error of the last LoadControls: 0 none, 1 file missing or not readable, 2 SHA1 mismatched
		/// </summary>
		[JsonIgnore]
		public int ControlErrorCode { get; private set; }

		/// <summary>
		/// Cache of the current generation run (null outside a run)
		/// </summary>
		[JsonIgnore]
		internal AGPCache GenCache { get; set; }

		/// <summary>
		/// Extension of the cache modules
		/// </summary>
		[JsonIgnore]
		public string GenCacheExt
		{
			get { return "js"; }
		}

		/// <summary>
		/// Cached file list of the current run
		/// </summary>
		[JsonIgnore]
		public List<string> FileCache { get; } = new List<string>();

		/// <summary>
		/// Error message ("" if none)
		/// </summary>
		[JsonIgnore]
		public string ProjErr { get; set; } = string.Empty;

		/// <summary>
		/// Was generation cancelled?
		/// </summary>
		[JsonIgnore]
		public bool Cancelled { get; set; }

		/// <summary>
		/// Log file of the last database sync ("" if none)
		/// </summary>
		[JsonIgnore]
		public string SyncLog { get; set; } = string.Empty;

		#endregion "Props"

		#region "Controls"

		/// <summary>
		/// Number of controls
		/// </summary>
		[JsonIgnore]
		public int ControlCount
		{
			get { return Controls.Count; }
		}

		/// <summary>
		/// Get a control by 1-based index (null if out of range)
		/// </summary>
		public AGPControl ControlItem(int Index)
		{
			if (Index >= 1 && Index <= Controls.Count)
				return Controls[Index - 1];
			return null;
		}

		/// <summary>
		/// Load a control file. Each &lt;control&gt; of the root becomes an AGPControl and the
		/// root's attributes the metadata. With Check on, the root's "sha1" attribute must be the
		/// SHA1 (hex, any case) of the UTF-8 bytes of the root's &lt;control&gt; elements' OuterXml
		/// joined in document order. False with ControlErrorCode 1 if the file is missing or not
		/// XML, 2 if the SHA1 is absent or does not match; then Items and MetaData are left as they
		/// were.
		/// </summary>
		public bool LoadControls(string FileName, ref List<AGPControl> Items, ref Dictionary<string, string> MetaData, bool Check)
		{
			ControlErrorCode = 0;
			XmlDocument doc = new XmlDocument();
			try
			{
				doc.XmlResolver = null;
				doc.Load(FileName);
			}
			catch (Exception)
			{
				ControlErrorCode = 1;
				return false;
			}
			XmlElement root = doc.DocumentElement;
			if (root == null)
			{
				ControlErrorCode = 1;
				return false;
			}
			XmlNodeList nodes = root.SelectNodes("control");
			if (Check)
			{
				StringBuilder sb = new StringBuilder();
				foreach (XmlNode node in nodes)
					sb.Append(node.OuterXml);
				if (!string.Equals(common.GetNodeAtt(root, "sha1"), Sha1Hex(sb.ToString()), StringComparison.OrdinalIgnoreCase))
				{
					ControlErrorCode = 2;
					return false;
				}
			}
			List<AGPControl> list = new List<AGPControl>();
			foreach (XmlNode node in nodes)
			{
				AGPControl ctrl = new AGPControl();
				ctrl.Load(node);
				list.Add(ctrl);
			}
			Dictionary<string, string> meta = new Dictionary<string, string>();
			foreach (XmlAttribute attr in root.Attributes)
				meta[attr.Name] = attr.Value;
			Items = list;
			MetaData = meta;
			return true;
		}

		// SHA1 of a string's UTF-8 bytes, lowercase hex
		private static string Sha1Hex(string s)
		{
			using (SHA1 sha = SHA1.Create())
			{
				byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(s));
				StringBuilder sb = new StringBuilder();
				foreach (byte b in hash)
					sb.Append(b.ToString("x2"));
				return sb.ToString();
			}
		}

		#endregion "Controls"

		#region "Extensions"

		/// <summary>
		/// Number of extensions
		/// </summary>
		[JsonIgnore]
		public int ExtensionCount
		{
			get { return _Extensions.Count; }
		}

		/// <summary>
		/// Get an extension by 1-based sequence number (null if out of range)
		/// </summary>
		public AGPExtension ExtensionSeq(int Index)
		{
			return _Extensions.Seq(Index);
		}

		/// <summary>
		/// Check if an extension exists (name in any case)
		/// </summary>
		public bool ExtensionExist(string Name)
		{
			return _Extensions.Item(Name) != null;
		}

		/// <summary>
		/// Delete an extension by name; false if there is none
		/// </summary>
		public bool DeleteExtension(string Name)
		{
			return _Extensions.Remove(Name);
		}

		#endregion "Extensions"

		#region "Menus"

		/// <summary>
		/// Number of menus
		/// </summary>
		[JsonIgnore]
		public int MenuCount
		{
			get { return Menus.Count; }
		}

		/// <summary>
		/// Add a menu (see the class notes for IDs and display order); false if the ID is taken
		/// or invalid
		/// </summary>
		public bool AddMenu(int MenuId, string MenuText, int MenuParentId, bool MenuGroup, string MenuSource, string MenuExtUrl, int MenuAnonymous, string MenuSecurity, string MenuUrl, string MenuType, bool MenuCustomUrl, int MenuLevel, bool MenuShow, int MenuDisplayOrder)
		{
			int id = MenuId;
			if (id == -1)
			{
				// Next free ID
				id = 1;
				foreach (AGPMenu m in Menus)
				{
					if (m.MenuId >= id)
						id = m.MenuId + 1;
				}
			}
			else if (id < 1 || MenuHasId(id))
			{
				return false;
			}
			AGPMenu menu = new AGPMenu();
			menu.MenuId = id;
			SetMenu(menu, MenuText, MenuParentId, MenuGroup, MenuSource, MenuExtUrl, MenuAnonymous, MenuSecurity, MenuUrl, MenuType, MenuCustomUrl, MenuLevel, MenuShow);
			Menus.Add(menu);
			PlaceMenu(menu, MenuDisplayOrder);
			SortMenu();
			return true;
		}

		/// <summary>
		/// Change a menu (every value is replaced; a display order other than its own places it
		/// after that order); false if there is no menu with the ID
		/// </summary>
		public bool ChangeMenu(int MenuId, string MenuText, int MenuParentId, bool MenuGroup, string MenuSource, string MenuExtUrl, int MenuAnonymous, string MenuSecurity, string MenuUrl, string MenuType, bool MenuCustomUrl, int MenuLevel, bool MenuShow, int MenuDisplayOrder)
		{
			AGPMenu menu = GetMenuItemById(MenuId);
			if (menu == null)
				return false;
			SetMenu(menu, MenuText, MenuParentId, MenuGroup, MenuSource, MenuExtUrl, MenuAnonymous, MenuSecurity, MenuUrl, MenuType, MenuCustomUrl, MenuLevel, MenuShow);
			if (MenuDisplayOrder != menu.MenuDisplayOrder)
				PlaceMenu(menu, MenuDisplayOrder);
			SortMenu();
			return true;
		}

		/// <summary>
		/// Delete a menu by ID; a negative ID deletes the menu of its absolute value and all its
		/// descendants. False if there is no such menu.
		/// </summary>
		public bool DeleteMenu(int Id)
		{
			if (Id == 0 || Id == int.MinValue)
				return false;
			int id = Math.Abs(Id);
			if (!MenuHasId(id))
				return false;
			List<int> ids = new List<int>();
			ids.Add(id);
			if (Id < 0)
			{
				// Add children until no more are found
				bool found = true;
				while (found)
				{
					found = false;
					foreach (AGPMenu m in Menus)
					{
						if (ids.Contains(m.MenuParentId) && !ids.Contains(m.MenuId))
						{
							ids.Add(m.MenuId);
							found = true;
						}
					}
				}
			}
			Menus.RemoveAll(m => ids.Contains(m.MenuId));
			return true;
		}

		/// <summary>
		/// Sort the menus by display order (equal orders keep their order)
		/// </summary>
		public void SortMenu()
		{
			Menus = Menus.OrderBy(m => m.MenuDisplayOrder).ToList();
		}

		/// <summary>
		/// Check if a menu with the ID exists
		/// </summary>
		public bool MenuHasId(int Id)
		{
			return GetMenuItemById(Id) != null;
		}

		/// <summary>
		/// Get a menu by ID (null if none)
		/// </summary>
		public AGPMenu GetMenuItemById(int Id)
		{
			foreach (AGPMenu m in Menus)
			{
				if (m.MenuId == Id)
					return m;
			}
			return null;
		}

		/// <summary>
		/// Check if a menu of the type ("TABLE", "URL") has the table name / source table
		/// </summary>
		public bool MenuHasTable(string MenuType, string Name)
		{
			return GetMenuItemByTableName(MenuType, Name) != null;
		}

		/// <summary>
		/// Get the first menu of the type ("TABLE", "URL", any case) whose table name (a TABLE
		/// menu's text) or source table (a URL menu's MenuSource) is Name (null if none)
		/// </summary>
		public AGPMenu GetMenuItemByTableName(string MenuType, string Name)
		{
			foreach (AGPMenu m in Menus)
			{
				string tableName = string.Equals(m.MenuType, "TABLE", StringComparison.OrdinalIgnoreCase) ? m.MenuText : m.MenuSource;
				if (string.Equals(m.MenuType, MenuType, StringComparison.OrdinalIgnoreCase) && tableName == Name)
					return m;
			}
			return null;
		}

		/// <summary>
		/// Get a menu by 1-based position in display order (null if out of range)
		/// </summary>
		public AGPMenu MenuItem(int Index)
		{
			if (Index >= 1 && Index <= Menus.Count)
				return Menus[Index - 1];
			return null;
		}

		// Set a menu's values except its ID and display order
		private void SetMenu(AGPMenu menu, string MenuText, int MenuParentId, bool MenuGroup, string MenuSource, string MenuExtUrl, int MenuAnonymous, string MenuSecurity, string MenuUrl, string MenuType, bool MenuCustomUrl, int MenuLevel, bool MenuShow)
		{
			menu.MenuText = MenuText ?? string.Empty;
			menu.MenuParentId = MenuParentId;
			menu.MenuGroup = MenuGroup;
			menu.MenuSource = MenuSource ?? string.Empty;
			menu.MenuExtUrl = MenuExtUrl ?? string.Empty;
			menu.MenuAnonymous = MenuAnonymous;
			menu.MenuSecurity = MenuSecurity ?? string.Empty;
			menu.MenuUrl = MenuUrl ?? string.Empty;
			menu.MenuType = MenuType ?? string.Empty;
			menu.MenuCustomUrl = MenuCustomUrl;
			menu.MenuLevel = MenuLevel;
			menu.MenuShow = MenuShow;
		}

		// Place a menu after a display order (below 0: first); the others at or above its new
		// order move up by one
		private void PlaceMenu(AGPMenu menu, int After)
		{
			int order = After + 1;
			if (After < 0)
			{
				order = 0;
				foreach (AGPMenu m in Menus)
				{
					if (m != menu && m.MenuDisplayOrder < order)
						order = m.MenuDisplayOrder;
				}
			}
			foreach (AGPMenu m in Menus)
			{
				if (m != menu && m.MenuDisplayOrder >= order)
					m.MenuDisplayOrder++;
			}
			menu.MenuDisplayOrder = order;
		}

		#endregion "Menus"
	}
}
