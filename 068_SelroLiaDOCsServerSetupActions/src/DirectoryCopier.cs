using System;
using System.IO;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	internal static class DirectoryCopier
	{
		// Copy a directory and all files and subdirectories to another location.
		public static void DirectoryCopy(string sourceDirName, string destDirName, Action<string> actionLogMessage)
		{
			// Get all files in the source directory and copy them to the new location.

			actionLogMessage(String.Format(Texts.CopyingFolder, sourceDirName, destDirName));

			foreach (string file in Directory.GetFiles(sourceDirName))
			{
				string destFileName = Path.Combine(destDirName, Path.GetFileName(file));

				actionLogMessage(String.Format(Texts.CopyingFile, file, destFileName));

				// The target is created only when there is a file to copy, so empty subfolders are
				// not recreated.
				if (!Directory.Exists(destDirName))
					Directory.CreateDirectory(destDirName);

				// Overwrites existing files at the target.
				File.Copy(file, destFileName, true);
			}

			// Have to call this recursively on the source 
			// directory's subdirectories.
			foreach (string directory in Directory.GetDirectories(sourceDirName))
			{
				// Strips the source prefix and everything up to the last backslash, e.g.
				// "C:\a\b\sub" gives "sub".
				string path = directory;
				path = path.Replace(sourceDirName, String.Empty);

				while (path.Contains(@"\"))
					path = path.Remove(0, path.IndexOf(@"\") + 1);

				string destSubFolder = Path.Combine(destDirName, path);

				DirectoryCopy(directory, destSubFolder, actionLogMessage);
			}
		}
	}
}
