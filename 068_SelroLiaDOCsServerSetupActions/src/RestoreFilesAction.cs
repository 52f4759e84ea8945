/*
 * Restores each executed storage folder from a named backup whose subfolder holds one folder per
 * storage. The live folder is moved aside to a sibling "Bcopy" and recreated empty, and the backup
 * contents are copied in. If the copy throws, the moved-aside folder is put back. Nothing happens
 * when the backup name is null or empty.
 */
using System;
using System.IO;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public sealed class RestoreFilesAction : SetupAction
	{
		private readonly BackupParameters _backup;

		public RestoreFilesAction(BackupParameters backup)
		{
			_backup = backup;
		}

		public override void Run()
		{
			if (string.IsNullOrEmpty(_backup.Name))
			{
				return;
			}

			LogMessage("RestoreFilesAction");
			LogMessage($"Backup name: '{_backup.Name}'");
			foreach (BackupParameters.BackupStorage backupStorage in _backup.ServerList)
			{
				LogMessage($"Storage executed: '{backupStorage.Executed}'");
				if (!backupStorage.Executed)
				{
					continue;
				}

				string name = _backup.Name;
				if (name.EndsWith(".sql", StringComparison.OrdinalIgnoreCase) ||
					name.EndsWith(".bak", StringComparison.OrdinalIgnoreCase))
				{
					// Removes a four-character extension, so "db.bak" becomes "db".
					name = name.Substring(0, name.Length - 4);
				}
				// For "db" and storage "Files" this is Path\db\Files.
				string store = Path.Combine(_backup.Path, Path.Combine(name, backupStorage.Storage.Name));
				ActionLogger.Trace($"Backup path: '{store}'");

				if (!Directory.Exists(backupStorage.Storage.Path))
				{
					Directory.CreateDirectory(backupStorage.Storage.Path);
				}

				// With no backup subfolder, the live folder is left as it is, or empty if it was
				// just created.
				if (Directory.Exists(backupStorage.Storage.Path) && Directory.Exists(store))
				{
					// Any older "Bcopy" is deleted first because Directory.Move fails when the
					// target exists.
					string backupPath = Path.Combine(Directory.GetParent(backupStorage.Storage.Path).ToString(), "Bcopy");
					if (Directory.Exists(backupPath))
					{
						Directory.Delete(backupPath, true);
					}

					Directory.Move(backupStorage.Storage.Path, backupPath);
					Directory.CreateDirectory(backupStorage.Storage.Path);

					try
					{
						DirectoryCopier.DirectoryCopy(store, backupStorage.Storage.Path, LogMessage);
					}
					catch
					{
						// If the copy fails, the partly filled folder is dropped and the parked
						// contents are moved back, then the exception is passed on.
						Directory.Delete(backupStorage.Storage.Path, true);
						Directory.Move(backupPath, backupStorage.Storage.Path);
						throw;
					}
					finally
					{
						// After the catch has moved it back this folder is gone, so only a
						// successful copy deletes it here.
						if (Directory.Exists(backupPath))
						{
							Directory.Delete(backupPath, true);
						}
					}
				}
			}
		}

		public override string ActionComment
		{
			get { return Strings.Texts.RestoringFilesBackup; }
		}

		private static void LogMessage(string message)
		{
			ActionLogger.Trace(message);
		}
	}
}
