/*
 * For each storage in the loaded file server configuration, this moves or copies the storage
 * folder into a per-storage folder under the backup path and records it in the backup's server
 * list. Storages on the same drive root as the target are moved, and the others are copied and
 * then deleted. Failures with IO, access or unsupported paths are reported and traced, and the
 * loop goes on to the next storage.
 */
using System;
using System.IO;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.FileServerConfig;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public sealed class BackupFilesAction : SetupAction
	{
		private readonly BackupParameters _backup;

		public BackupFilesAction(BackupParameters backup)
		{
			_backup = backup;
		}

		public override void Run()
		{
			// A null or empty backup name means no file backup is wanted, so nothing is traced or
			// touched.
			if (string.IsNullOrEmpty(_backup.Name))
				return;

			ActionLogger.Trace(nameof(BackupFilesAction));
			ActionLogger.Trace("Backup name: '" + _backup.Name + "'");

			var serversConfig = new FileServerConfiguration();
			serversConfig.Load();

			foreach (Storage storage in serversConfig.Storages)
			{
				ActionLogger.Trace("Storage name: '" + storage.Name + "'");
				ActionLogger.Trace("Storage path: '" + storage.Path + "'");

				var serverBackup = new BackupParameters.BackupStorage(storage);

				string backupSubName = _backup.Name;

				// Drops a four-character database extension from the name, so "Nightly.bak"
				// becomes "Nightly".
				if (backupSubName.EndsWith(".sql", StringComparison.OrdinalIgnoreCase) || backupSubName.EndsWith(".bak", StringComparison.OrdinalIgnoreCase))
					backupSubName = backupSubName.Substring(0, backupSubName.Length - 4);

				// With path "D:\Backups", name "Nightly" and storage "Main", this gives
				// "D:\Backups\Nightly\Main".
				string serverBackupName = Path.Combine(_backup.Path, Path.Combine(backupSubName, storage.Name));
			
				ActionLogger.Trace("Backup path: '" + serverBackupName + "'");

				try
				{
					Directory.CreateDirectory(serverBackupName);

					if (Directory.Exists(serverBackupName))
					{
						if (Directory.GetDirectoryRoot(storage.Path) == Directory.GetDirectoryRoot(serverBackupName))
						{
							LogMessage(String.Format(Texts.MovingFolder, storage.Path, serverBackupName));
							// The leaf folder that was just created is removed because
							// Directory.Move fails if the destination exists. Its parent folders
							// stay in place.
							Directory.Delete(serverBackupName, true);
							Directory.Move(storage.Path, serverBackupName);
						}
						else
						{
							// Directory.Move cannot cross volumes, so storages on another root are
							// copied.
							DirectoryCopier.DirectoryCopy(storage.Path, serverBackupName, LogMessage);
							// Setting Executed here keeps the check below from adding this storage
							// a second time.
							serverBackup.Executed = true;
							_backup.ServerList.Add(serverBackup);
							Directory.Delete(storage.Path, true);
						}
					}

					// Storages that reached this point, or whose copy was complete, are recorded as backed up.
					if (!serverBackup.Executed)
					{
						serverBackup.Executed = true;
						_backup.ServerList.Add(serverBackup);
					}
				}
				catch (IOException error)
				{
					// The message goes both to event listeners and to the trace log.
					var message = String.Format(Texts.ErrorCopyingStorage, storage.Name, error.Message);
					SendMessage(message);
					LogMessage(message);
				}
				catch (UnauthorizedAccessException error)
				{
					var message = String.Format(Texts.ErrorCopyingStorage, storage.Name, error.Message);
					SendMessage(message);
					LogMessage(message);
				}
				catch (NotSupportedException error)
				{
					var message = String.Format(Texts.ErrorCopyingStorage, storage.Name, error.Message);
					SendMessage(message);
					LogMessage(message);
				}
			}
		}

		public void SendMessage(string message)
		{
			ActionEventArgs args;
			OnRunning(args = new ActionEventArgs(this)
			{
				TotalCount = 0,
				Messages = new[] { message }
			});
		}

		private static void LogMessage(string message)
		{
			ActionLogger.Trace(message);
		}

		public override string ActionComment => Texts.FilesBackup;

		public override bool Visible => false;
	}
}
