/*
 * Keeps an in-memory list of cache entries and saves it to a cache.xml file in a per-template
 * folder under the user's Personal folder. Each entry is identified by a group and a key, and
 * carries a timestamp and a file size. The constructor builds the folder chain and loads the XML
 * if it already exists. Callers then add, remove, check or match entries in memory, and nothing
 * reaches disk until WriteCacheFile is called. Group and key lookups ignore case, and timestamps
 * are written in a form LoadCache reads back with Convert.ToDateTime.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;

namespace EW
{
	// Manage cache information
	internal class AGPCache
	{
		/// <summary>
		/// One cached item; Group plus Key form its identity, and they are compared without regard
		/// to case.
		/// </summary>
		private class AGCache {
			internal string Group = string.Empty;
			internal string Key = string.Empty;
			internal DateTime TimeStamp = DateTime.MinValue;
			internal long FileSize = 0;
		} // end class
		private List<AGCache> CacheList = new List<AGCache>();
		internal string CacheFolder = string.Empty;
		private string CacheFile;
		/// <summary>
		/// The local CacheFolder hides the field of the same name. The field stays empty until the
		/// last line assigns the finished path, after the folders exist and any saved entries are
		/// loaded.
		/// </summary>
		internal AGPCache(string TemplateName)
		{
			CacheList.Clear();
			AGPVars.PersonalFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			string CacheFolder = common.ProperFolderName(AGPVars.PersonalFolder) + common.ProperPathName(AGPVars.ProductName);
			// Each level is created on its own if missing, ending in Templates, the template name
			// and cache below the product folder.
			if (!Directory.Exists(CacheFolder))
				Directory.CreateDirectory(CacheFolder);
			CacheFolder = CacheFolder + "\\Templates";
			if (!Directory.Exists(CacheFolder))
				Directory.CreateDirectory(CacheFolder);
			CacheFolder = CacheFolder + "\\" + common.ProperPathName(TemplateName);
			if (!Directory.Exists(CacheFolder))
				Directory.CreateDirectory(CacheFolder);
			CacheFolder = CacheFolder + "\\cache";
			if (!Directory.Exists(CacheFolder))
				Directory.CreateDirectory(CacheFolder);
			CacheFile = CacheFolder + "\\cache.xml";
			// With no saved file, the list starts empty.
			if (File.Exists(CacheFile))
				LoadCache();
			this.CacheFolder = CacheFolder;
		}

		// Add a cache
		internal bool AddCache(string Group, string Key, DateTime Dt, long Filesize) {
			// The same group and key in any case count as the same entry. Adding one again updates
			// its timestamp and size instead of making a duplicate, and both branches return true.
			AGCache Cached = CacheList.Find(delegate(AGCache c) { 
				return (c.Group.ToLowerInvariant() == Group.ToLowerInvariant()) && 
					(c.Key.ToLowerInvariant() == Key.ToLowerInvariant()); 
			});
			if (Cached != null) {
				Cached.TimeStamp = Dt;
				Cached.FileSize = Filesize;
				return true;
			} else {
				AGCache c = new AGCache();
				c.Group = Group;
				c.Key = Key;
				c.TimeStamp = Dt;
				c.FileSize = Filesize;
				CacheList.Add(c);
				return true;
			}
		} // end AddCache

		// Delete a cache
		internal bool DeleteCache(string Group, string Key) {
			AGCache Cached = CacheList.Find(delegate(AGCache c) { 
				return (c.Group.ToLowerInvariant() == Group.ToLowerInvariant()) && 
					(c.Key.ToLowerInvariant() == Key.ToLowerInvariant()); 
			});
			if (Cached != null) {
				CacheList.Remove(Cached);
				return true;
			} else
				return false;
		} // end DeleteCache

		// Delete cache by group
		internal bool DeleteCacheGroup(string Group) {
			List<AGCache> Cached = CacheList.FindAll(delegate(AGCache c) { 
				return (c.Group.ToLowerInvariant() == Group.ToLowerInvariant()); 
			});
			// Returns false only when no entry belongs to the group.
			if (Cached.Count > 0) {
				CacheList.RemoveAll(delegate(AGCache c) {
					return (c.Group.ToLowerInvariant() == Group.ToLowerInvariant());
				});
				return true;
			} else
				return false;
		} // end DeleteCacheGroup

		// Delete all cache
		internal bool DeleteAllCache()
		{
			CacheList.Clear();
			return true;
		} // end DeleteAllCache

		// Check a cache item
		internal int CheckCache(string Group, string Key, DateTime Dt, long Filesize)
		{
			AGCache Cached = CacheList.Find(delegate(AGCache c) { 
				return (c.Group.ToLowerInvariant() == Group.ToLowerInvariant()) && 
					(c.Key.ToLowerInvariant() == Key.ToLowerInvariant()); 
			});
			// Returns 0 when timestamp and size both match, 1 when the entry exists but differs,
			// and 2 when it is absent. Timestamps are compared through their default string form,
			// so differences that form leaves out, such as fractions of a second, are ignored.
			if (Cached != null)
				return (Cached.TimeStamp.ToString() == Dt.ToString() && Cached.FileSize == Filesize) ?
					0 : 1; // Timestamp/File size mismatch
			else
				return 2; // Key not found
		} // end CheckCache

		// Get cache date
		internal DateTime GetCacheDate(string Group, string Key)
		{
			AGCache Cached = CacheList.Find(delegate(AGCache c) { 
				return (c.Group.ToLowerInvariant() == Group.ToLowerInvariant()) && 
					(c.Key.ToLowerInvariant() == Key.ToLowerInvariant()); 
			});
			// DateTime.MinValue stands for an entry that is not present.
			if (Cached != null)
				return Cached.TimeStamp;
			else
				return DateTime.MinValue;
		} // end GetCacheDate

		// Match a cache group
		internal bool MatchCacheGroup(string Group, List<string> KeyList)
		{
			List<AGCache> Cached = CacheList.FindAll(delegate(AGCache c) { 
				return (c.Group.ToLowerInvariant() == Group.ToLowerInvariant()); 
			});
			// True only when the group holds as many entries as KeyList and every key is found
			// among them, case aside. For example, a group with keys a and b matches ["B","a"] but
			// not ["a"].
			if (Cached.Count != KeyList.Count)
				return false;
			foreach (string Key in KeyList) {
				if ((Cached.Find(delegate(AGCache c) { 
					return (c.Key.ToLowerInvariant() == Key.ToLowerInvariant());
				}) == null))
					return false;
			}
			return true;
		}

		// Write cache.xml
		internal void WriteCacheFile() {
			// Builds the whole document from CacheList and overwrites cache.xml, so removals in
			// memory reach disk only when this runs.
			XmlDocument doc = new XmlDocument();

			// Root element
			XmlNode docNode = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
			doc.AppendChild(docNode);
			XmlNode RootNode = doc.CreateElement("Cache");
			XmlAttribute attr;
			attr = doc.CreateAttribute("Product");
			attr.Value = AGPVars.ProductName;
			RootNode.Attributes.Append(attr);
			attr = doc.CreateAttribute("Version");
			attr.Value = AGPVars.ProductVersion;
			RootNode.Attributes.Append(attr);
			doc.AppendChild(RootNode);

			// Add cache items
			foreach (var cache in CacheList) {
				XmlNode Node = doc.CreateElement("CacheEntry");
				attr = doc.CreateAttribute("Group");
				attr.Value = cache.Group;
				Node.Attributes.Append(attr);
				attr = doc.CreateAttribute("Key");
				attr.Value = cache.Key;
				Node.Attributes.Append(attr);
				attr = doc.CreateAttribute("DateTime");
				// Written as year/month/day hour:minute:second so LoadCache can parse it;
				// fractions of a second are dropped.
				attr.Value = FormatDateTime(cache.TimeStamp);
				Node.Attributes.Append(attr);
				attr = doc.CreateAttribute("Size");
				attr.Value = cache.FileSize.ToString();
				Node.Attributes.Append(attr);
				RootNode.AppendChild(Node);
			}

			// Save file
			try {
				doc.Save(CacheFile);
			} catch (Exception ex) {
				throw ex;
			}
		} // end WriteCacheFile

		// Format date/time
		private string FormatDateTime(DateTime dt)
		{
			return common.ZeroPad(dt.Year, 4) + "/" + common.ZeroPad(dt.Month, 2) + "/" + common.ZeroPad(dt.Day, 2)
				+ " " + common.ZeroPad(dt.Hour, 2) + ":" + common.ZeroPad(dt.Minute, 2) + ":" + common.ZeroPad(dt.Second, 2);
		} // end FormatDateTime

		// Quick Load cache
		private void LoadCache()
		{
			XmlDocument doc = new XmlDocument();
			// With no resolver, loading does not fetch external DTDs or entities the file refers
			// to.
			doc.XmlResolver = null;
			try {
				doc.Load(CacheFile);
				XmlNodeList nodes = doc.SelectNodes("/Cache/CacheEntry");
				// The list is cleared only after the file has parsed, so a file that fails to load
				// leaves the list as it was. A bad entry partway through still leaves the entries
				// read before it.
				CacheList.Clear();
				foreach (XmlNode node in nodes) {
					AGCache entry = new AGCache();
					// A missing attribute makes GetNamedItem return null, and reading its Value
					// then throws; any exception is rethrown to the constructor's caller.
					entry.Group = node.Attributes.GetNamedItem("Group").Value;
					entry.Key = node.Attributes.GetNamedItem("Key").Value;
					entry.TimeStamp = Convert.ToDateTime(node.Attributes.GetNamedItem("DateTime").Value);
					entry.FileSize = Convert.ToInt64(node.Attributes.GetNamedItem("Size").Value);
					CacheList.Add(entry);
				}
			} catch (Exception ex) {
				throw ex;
			}
		} // end LoadCache
	} // end class
} // end namespace
