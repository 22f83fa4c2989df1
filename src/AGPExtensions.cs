using System;
using System.Collections;
using System.Collections.Generic;

namespace EW
{
	/// <summary>
	/// An extension of the template: its own zip of template files merged into the template's
	/// controls
	/// </summary>
	public class AGPExtension
	{
		/// <summary>
		/// Extension name
		/// </summary>
		public string Name { get; set; } = string.Empty;

		/// <summary>
		/// Is the extension used in generation?
		/// </summary>
		public bool Enabled { get; set; }

		/// <summary>
		/// Folder where the extension's XML file and zip are installed
		/// </summary>
		public string Folder { get; set; } = string.Empty;

		/// <summary>
		/// Is the extension a view template (enabled by a field's FldViewTemplate)?
		/// </summary>
		public bool IsViewTemplate { get; set; }

		/// <summary>
		/// File name of the extension's zip (in Folder)
		/// </summary>
		public string Template { get; set; } = string.Empty;

		/// <summary>
		/// File name of the extension's XML file (in Folder)
		/// </summary>
		public string XmlFile { get; set; } = string.Empty;
	}

	/// <summary>
	/// The extensions of a project, in the order they were added. Names are matched
	/// case-insensitively.
	/// </summary>
	[System.Reflection.DefaultMember("Item")]
	public class AGPExtensions : IEnumerable<AGPExtension>
	{
		private List<AGPExtension> _List = new List<AGPExtension>();

		/// <summary>
		/// Number of extensions
		/// </summary>
		public int Count
		{
			get { return _List.Count; }
		}

		/// <summary>
		/// Get an extension by name (null if none)
		/// </summary>
		public AGPExtension Item(string Name)
		{
			foreach (AGPExtension ext in _List)
			{
				if (string.Equals(ext.Name, Name, StringComparison.OrdinalIgnoreCase))
					return ext;
			}
			return null;
		}

		/// <summary>
		/// Get an extension by 1-based sequence number (null if out of range)
		/// </summary>
		public AGPExtension Seq(int Index)
		{
			if (Index >= 1 && Index <= _List.Count)
				return _List[Index - 1];
			return null;
		}

		/// <summary>
		/// Add an extension; false if it is null, has no name or its name is taken
		/// </summary>
		public bool Add(AGPExtension Extension)
		{
			if (Extension == null || string.IsNullOrEmpty(Extension.Name) || Item(Extension.Name) != null)
				return false;
			_List.Add(Extension);
			return true;
		}

		/// <summary>
		/// Remove an extension by name; false if there is none
		/// </summary>
		public bool Remove(string Name)
		{
			AGPExtension ext = Item(Name);
			if (ext == null)
				return false;
			_List.Remove(ext);
			return true;
		}

		/// <summary>
		/// Enumerate the extensions in order
		/// </summary>
		public IEnumerator<AGPExtension> GetEnumerator()
		{
			return _List.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _List.GetEnumerator();
		}
	}
}
