using System;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Win32;

namespace EW
{
	/// <summary>
	/// Shared helpers: settings from the registry, file and folder names, and the template folders.
	/// </summary>
	internal static class common
	{
		#region "Settings"

		// The settings key of the product; AGPTrendline reads its "\Trendline" subkey
		internal static string reg_Section_Settings
		{
			get { return "Software\\" + AGPVars.ProductName + "\\Settings"; }
		}

		internal static string reg_Section_Settings_General
		{
			get { return reg_Section_Settings + "\\General"; }
		}

		internal static string reg_Section_Settings_Project
		{
			get { return reg_Section_Settings + "\\Project"; }
		}

		/// <summary>
		/// A registry value as a string, "" when the hive, key or value is absent.
		/// </summary>
		internal static string LoadRegValue(string hive, string section, string name)
		{
			RegistryKey root;
			switch ((hive ?? string.Empty).ToUpperInvariant())
			{
				case "HKCU":
				case "HKEY_CURRENT_USER":
					root = Registry.CurrentUser;
					break;
				case "HKLM":
				case "HKEY_LOCAL_MACHINE":
					root = Registry.LocalMachine;
					break;
				default:
					return string.Empty;
			}
			try
			{
				using (RegistryKey key = root.OpenSubKey(section))
				{
					object value = (key == null) ? null : key.GetValue(name);
					return (value == null) ? string.Empty : value.ToString();
				}
			}
			catch (Exception)
			{
				return string.Empty;
			}
		}

		// A value of the General settings
		internal static string LoadRegDefault(string name)
		{
			return LoadRegValue("HKCU", reg_Section_Settings_General, name);
		}

		// True when the GitPath setting names an existing folder
		internal static bool UseGitSource()
		{
			string path = GetGitPath();
			return !string.IsNullOrEmpty(path) && Directory.Exists(NativePath(path));
		}

		internal static string GetGitPath()
		{
			return LoadRegDefault("GitPath");
		}

		#endregion "Settings"

		#region "Paths"

		/// <summary>
		/// The path with "\" turned into the platform separator, so that the files' "\" joins open on
		/// Unix too.
		/// </summary>
		internal static string NativePath(string path)
		{
			if (string.IsNullOrEmpty(path) || Path.DirectorySeparatorChar == '\\')
				return path;
			return path.Replace('\\', Path.DirectorySeparatorChar);
		}

		// The folder name with a trailing "\" ("" stays "")
		internal static string ProperFolderName(string folder)
		{
			if (string.IsNullOrEmpty(folder))
				return string.Empty;
			return (folder.EndsWith("\\") || folder.EndsWith("/")) ? folder : folder + "\\";
		}

		// A name made safe as a folder name
		internal static string ProperPathName(string name)
		{
			char[] invalid = Path.GetInvalidFileNameChars().Concat("\\/:*?\"<>|".ToCharArray()).ToArray();
			char[] chars = (name ?? string.Empty).ToCharArray();
			for (int i = 0; i < chars.Length; i++)
			{
				if (invalid.Contains(chars[i]))
					chars[i] = '_';
			}
			return new string(chars);
		}

		// The position of the last "\" or "/", -1 when none
		private static int LastSeparator(string path)
		{
			return (path ?? string.Empty).LastIndexOfAny(new[] { '\\', '/' });
		}

		internal static string GetFileName(string path)
		{
			if (string.IsNullOrEmpty(path))
				return string.Empty;
			return path.Substring(LastSeparator(path) + 1);
		}

		internal static string GetFileNameWithoutExtension(string path)
		{
			string name = GetFileName(path);
			int dot = name.LastIndexOf('.');
			return (dot < 0) ? name : name.Substring(0, dot);
		}

		// The extension without its dot
		internal static string GetFileExtension(string path)
		{
			string name = GetFileName(path);
			int dot = name.LastIndexOf('.');
			return (dot < 0) ? string.Empty : name.Substring(dot + 1);
		}

		// The folder of the path, without a trailing separator
		internal static string GetFilePath(string path)
		{
			int pos = LastSeparator(path);
			return (pos < 0) ? string.Empty : path.Substring(0, pos);
		}

		internal static void ForceFolder(string path)
		{
			if (string.IsNullOrEmpty(path))
				return;
			path = NativePath(path);
			if (!Directory.Exists(path))
				Directory.CreateDirectory(path);
		}

		internal static string LoadFile(string path)
		{
			return File.ReadAllText(NativePath(path));
		}

		internal static string ZeroPad(int n, int width)
		{
			return n.ToString().PadLeft(width, '0');
		}

		// The folder of the library, without a trailing separator
		internal static string GetInstallPath()
		{
			// CodeBase is where the library was loaded from, also when a test host shadow-copies it
			return Path.GetDirectoryName(new Uri(typeof(AGP).Assembly.CodeBase).LocalPath);
		}

		internal static string LoadPathName(string basePath, string name)
		{
			return ProperFolderName(basePath) + name;
		}

		// The attribute's value, "" when the node or the attribute is absent
		internal static string GetNodeAtt(XmlNode node, string name)
		{
			if (node == null || node.Attributes == null)
				return string.Empty;
			XmlAttribute att = node.Attributes[name];
			return (att == null) ? string.Empty : att.Value;
		}

		#endregion "Paths"

		#region "Templates"

		/// <summary>
		/// The folder itself when it holds control.xml, else its first subfolder (in name order) that
		/// does, else "".
		/// </summary>
		internal static string GetTemplateRoot(string folder)
		{
			if (string.IsNullOrEmpty(folder) || !Directory.Exists(NativePath(folder)))
				return string.Empty;
			if (File.Exists(NativePath(ProperFolderName(folder) + "control.xml")))
				return folder;
			string[] subFolders = Directory.GetDirectories(NativePath(folder)).Select(d => Path.GetFileName(d)).ToArray();
			Array.Sort(subFolders, StringComparer.Ordinal);
			foreach (string name in subFolders)
			{
				string subFolder = ProperFolderName(folder) + name;
				if (File.Exists(NativePath(ProperFolderName(subFolder) + "control.xml")))
					return subFolder;
			}
			return string.Empty;
		}

		// The template folder, or the unpacked folder of the extension
		internal static string GetCurrentTemplateFolder(string extension)
		{
			if (string.IsNullOrEmpty(extension))
				return AGPVars.TemplateFolder;
			string folder = AGPVars.ExtensionRootFolder + "\\" + extension;
			string root = GetTemplateRoot(folder);
			return string.IsNullOrEmpty(root) ? folder : root;
		}

		#endregion "Templates"
	}
}
