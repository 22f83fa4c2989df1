using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Newtonsoft.Json;

namespace EW
{
	/// <summary>
	/// A loaded language file
	/// </summary>
	public class AGPLanguageFile
	{
		/// <summary>
		/// File name (without path)
		/// </summary>
		public string File { get; set; } = string.Empty;

		/// <summary>
		/// Language id (the root's "id" attribute)
		/// </summary>
		public string Id { get; set; } = string.Empty;

		/// <summary>
		/// Locale (the root's "locale" attribute)
		/// </summary>
		public string Locale { get; set; } = string.Empty;

		/// <summary>
		/// The loaded XML document
		/// </summary>
		[JsonIgnore]
		public XmlDocument Document { get; set; }
	}

	/// <summary>
	/// The language files of a generation run (XML, root "ew-language")
	/// </summary>
	public class AGPLanguage
	{
		/// <summary>
		/// The loaded language files, in load order (a file loaded again replaces its entry)
		/// </summary>
		public List<AGPLanguageFile> Files { get; } = new List<AGPLanguageFile>();

		/// <summary>
		/// Clear the loaded files
		/// </summary>
		public void ResetFiles()
		{
			Files.Clear();
		}

		/// <summary>
		/// Load a language file; false (never an exception) if it is missing, not XML or its root
		/// is not "ew-language"
		/// </summary>
		public bool Load(string FileName)
		{
			try
			{
				if (string.IsNullOrEmpty(FileName) || !System.IO.File.Exists(FileName))
					return false;
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(FileName);
				XmlElement root = doc.DocumentElement;
				if (root == null || root.Name.ToLowerInvariant() != "ew-language")
					return false;
				AGPLanguageFile lang = new AGPLanguageFile();
				lang.File = common.GetFileName(FileName);
				lang.Id = common.GetNodeAtt(root, "id");
				lang.Locale = common.GetNodeAtt(root, "locale");
				lang.Document = doc;
				int i = FindFile(lang.File);
				if (i >= 0)
					Files[i] = lang;
				else
					Files.Add(lang);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Get the id of a loaded language file by its file name (path and double quotes ignored,
		/// case-insensitive); "" if it is not loaded
		/// </summary>
		public string GetFileId(string FileName)
		{
			int i = FindFile(FileName);
			return (i >= 0) ? Files[i].Id : string.Empty;
		}

		// Index of a loaded file by name, -1 if none
		private int FindFile(string FileName)
		{
			string fn = common.GetFileName(AGPVars.doublequote(FileName, 0));
			for (int i = 0; i < Files.Count; i++)
			{
				if (string.Equals(Files[i].File, fn, StringComparison.OrdinalIgnoreCase))
					return i;
			}
			return -1;
		}
	}

	/// <summary>
	/// The filters of a generation run, read from the XML file named by the "Filter" setting
	/// </summary>
	public class AGPFilter
	{
		/// <summary>
		/// The attributes (name to value) of each &lt;filter&gt; element, in document order
		/// </summary>
		public List<Dictionary<string, string>> Filters { get; } = new List<Dictionary<string, string>>();

		/// <summary>
		/// Load the filters; none when the setting is unset or its file is missing or not XML
		/// </summary>
		public void Load()
		{
			Filters.Clear();
			string file = common.LoadRegDefault("Filter");
			if (string.IsNullOrEmpty(file) || !File.Exists(file))
				return;
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(file);
				foreach (XmlNode node in doc.SelectNodes("//filter"))
				{
					Dictionary<string, string> filter = new Dictionary<string, string>();
					foreach (XmlAttribute attr in node.Attributes)
						filter[attr.Name] = attr.Value;
					Filters.Add(filter);
				}
			}
			catch (Exception)
			{
				// A file that can't be read gives no filters
				Filters.Clear();
			}
		}
	}

	/// <summary>
	/// The code base of a generation run: code fragments by id, read from an XML file of
	/// &lt;code id="..."&gt;text&lt;/code&gt; elements
	/// </summary>
	public class AGPCodeBase
	{
		/// <summary>
		/// Code text by id (a later element with the same id wins)
		/// </summary>
		public Dictionary<string, string> Codes { get; } = new Dictionary<string, string>();

		/// <summary>
		/// Load a code base file, replacing what was loaded; false (never an exception) if it is
		/// missing or not XML
		/// </summary>
		public bool Load(string FileName)
		{
			Codes.Clear();
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(FileName);
				foreach (XmlNode node in doc.SelectNodes("//code"))
				{
					string id = common.GetNodeAtt(node, "id");
					if (!string.IsNullOrEmpty(id))
						Codes[id] = node.InnerText;
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
