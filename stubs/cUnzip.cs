// Stand-in for the outside unzip component, which cannot be had: it hands the work on to
// System.IO.Compression (ZipFile and ZipArchive).
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace EW
{
	/// <summary>
	/// Unzips ZipName into DestDir.
	/// </summary>
	internal class cUnzip
	{
		public string ZipName = string.Empty;
		public string DestDir = string.Empty;
		// Keep each entry's last-write time on its file
		public bool RetainAttributes = false;
		// Keep the entries' folders; off, every file lands in DestDir itself
		public bool RecreateDirs = true;
		// 1 overwrites existing files, any other value keeps them
		public int OverwriteMode = 0;

		/// <summary>
		/// Extracts every entry. Entry names may use "/" or "\"; an entry whose name reaches outside
		/// DestDir ("..") is skipped.
		/// </summary>
		public void Unzip()
		{
			string destDir = common.NativePath(DestDir);
			Directory.CreateDirectory(destDir);
			using (ZipArchive archive = ZipFile.OpenRead(common.NativePath(ZipName)))
			{
				foreach (ZipArchiveEntry entry in archive.Entries)
				{
					string[] parts = entry.FullName.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries)
						.Where(p => p != ".").ToArray();
					if (parts.Length == 0 || parts.Contains(".."))
						continue;
					bool isFolder = entry.FullName.EndsWith("/") || entry.FullName.EndsWith("\\");
					if (!RecreateDirs)
					{
						if (isFolder)
							continue;
						parts = new[] { parts[parts.Length - 1] };
					}
					string target = Path.Combine(destDir, Path.Combine(parts));
					if (isFolder)
					{
						Directory.CreateDirectory(target);
						continue;
					}
					Directory.CreateDirectory(Path.GetDirectoryName(target));
					if (File.Exists(target))
					{
						if (OverwriteMode != 1)
							continue;
						File.SetAttributes(target, FileAttributes.Normal);
					}
					using (Stream input = entry.Open())
					using (FileStream output = new FileStream(target, FileMode.Create, FileAccess.Write))
					{
						input.CopyTo(output);
					}
					if (RetainAttributes)
						File.SetLastWriteTime(target, entry.LastWriteTime.DateTime);
				}
			}
		}
	}
}
