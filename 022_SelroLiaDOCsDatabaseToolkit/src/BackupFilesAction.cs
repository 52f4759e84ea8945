/*
 * Moves or copies each storage folder from the file server configuration into a folder for this
 * backup, and records each handled storage in the backup parameters so the restore action can find
 * it. Run loads the configuration and builds a target path for each storage. It moves the folder
 * when both paths share a drive root and otherwise copies the tree recursively; either way the
 * original folder is gone afterwards. An error for one storage is reported and logged, and the
 * loop goes on to the next storage.
 */
using System;
using System.Data.Common;
using System.IO;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.FileServerConfig;
using SelroLia.DOCs.DatabaseToolkit.Actions;

namespace SelroLia.DOCs.DatabaseToolkit
{
	public class BackupFilesAction : SetupAction
	{
		/// <summary>
		/// Shared with RestoreFilesAction: Run fills ServerList, and the restore reads the same
		/// Name and Path to rebuild each folder path.
		/// </summary>
		protected BackupParameters _backup;

		public BackupFilesAction(BackupParameters backup)
		{
		    _backup = backup;
		}

		public override void Run()
		{
		    // Without a backup name there is no files backup, so nothing is logged or added.
		    if (string.IsNullOrEmpty(_backup.Name))
		    {
                return;
		    }
			ToolkitLogger.NLog.Trace(string.Format("{0}", "BackupFilesAction"));
			ToolkitLogger.NLog.Trace(string.Format("Backup name: '{0}'", _backup.Name));
            ServerConfiguration config = new ServerConfiguration();
            config.Load();

            foreach (ServerConfiguration.Storage storage in config.Storages)
			{
				ToolkitLogger.NLog.Trace(string.Format("Storage name: '{0}'", storage.Name));
				ToolkitLogger.NLog.Trace(string.Format("Storage path: '{0}'", storage.Path));
                BackupParameters.BackupStorage backupStorage = new BackupParameters.BackupStorage(storage);
                string backupName = _backup.Name;
				// A .sql or .bak extension, in any letter case, is dropped so the folder is named
				// after the backup. For example, Name "Daily.BAK", Path "D:\Backups" and storage
				// "Main" give D:\Backups\Daily\Main.
				if (backupName.ToLowerInvariant().EndsWith(".sql") || backupName.ToLowerInvariant().EndsWith(".bak"))
				{
					backupName = backupName.Substring(0, backupName.Length - 4);
				}
                string backupPathDir = Path.Combine(_backup.Path, Path.Combine(backupName, storage.Name));
				ToolkitLogger.NLog.Trace(string.Format("Backup path: '{0}'", backupPathDir));
				try
				{
					Directory.CreateDirectory(backupPathDir);

                    if (Directory.Exists(backupPathDir))
                    {
                        // Directory.Move cannot cross volumes, so a move is used only when the
                        // drive roots match. The target that was just created is deleted first
                        // because Move needs a destination that does not exist yet.
                        if (Directory.GetDirectoryRoot(storage.Path) == Directory.GetDirectoryRoot(backupPathDir))
                        {
                            LogMessage(string.Format(Properties.Resources.MovingFolder, storage.Path, backupPathDir));
                            Directory.Delete(backupPathDir, true);
                            Directory.Move(storage.Path, backupPathDir);
                        }
                        else
                        {
                            // Across roots the tree is copied first, and only then is the source
                            // deleted.
                            DirectoryCopy(storage.Path, backupPathDir);
                            backupStorage.Executed = true;
                            _backup.ServerList.Add(backupStorage);
                            Directory.Delete(storage.Path, true);
                        }
                    }

                    // Executed is set only once the storage is complete at the backup path; a failed
                    // storage is not added and is later skipped on restore.
                    if (!backupStorage.Executed)
                    {
                        backupStorage.Executed = true;
                        _backup.ServerList.Add(backupStorage);
                    }
				}
				catch (IOException exception)
				{
					string message = string.Format(Properties.Resources.ErrorCopyingStorage, storage.Name, exception.Message);
					RaiseMessage(message);
					LogMessage(message);
					continue;
				}
				catch (UnauthorizedAccessException exception)
				{
					string message = string.Format(Properties.Resources.ErrorCopyingStorage, storage.Name, exception.Message);
					RaiseMessage(message);
					LogMessage(message);
					continue;
				}
				catch (NotSupportedException exception)
				{
					string message = string.Format(Properties.Resources.ErrorCopyingStorage, storage.Name, exception.Message);
					RaiseMessage(message);
					LogMessage(message);
					continue;
				}
			}
		}

		/// <summary>
		/// Скопировать все файлы из одной папки в другую
		/// </summary>
		/// <param name="sourceDirName">Исходная папка</param>
		/// <param name="destDirName">Папка куда копируются файлы</param>
		protected void DirectoryCopy(string sourceDirName, string destDirName)
		{
            // Recursive: files at this level are copied first, overwriting same-named targets,
            // then each subfolder is copied under its own name.
            LogMessage(string.Format(Properties.Resources.CopyingFolder, sourceDirName, destDirName));

		    // Получить файлы
			foreach (string file in Directory.GetFiles(sourceDirName))
			{
				string destFileName = Path.Combine(destDirName, Path.GetFileName(file));
                LogMessage(string.Format(Properties.Resources.CopyingFile, file, destFileName));
				// The destination is created only when this level has a file, so a folder with no
				// files anywhere below it is not recreated.
				if (!Directory.Exists(destDirName))
				{
					Directory.CreateDirectory(destDirName);
				}
			    File.Copy(file, destFileName, true);
			}

			foreach (string dir in Directory.GetDirectories(sourceDirName))
			{
				string nextDir = dir.ToString();
				// Removing the source prefix and then everything up to the last backslash leaves
				// the leaf name. For example, C:\S\logs becomes \logs and then logs.
				nextDir = nextDir.Replace(sourceDirName, string.Empty);
				while (nextDir.Contains("\\"))
				{
					nextDir = nextDir.Remove(0, nextDir.IndexOf("\\") + 1);
				}

			    DirectoryCopy(dir, Path.Combine(destDirName, nextDir));
			}
		}

		public virtual void RaiseMessage(string message)
		{
			// Wraps one message in event arguments with a zero total count and passes it to
			// OnRunning.
			ActionEventArgs e = new ActionEventArgs(this);
			e.TotalCount = 0;
			e.Messages = new[] { message };
			OnRunning(e);
		}

		public void LogMessage(string message)
		{
			ToolkitLogger.NLog.Trace(message);
		}

		public override string ToString()
		{
			return string.Format(Properties.Resources.FilesBackup);
		}

		public override bool Visible
		{
			get { return false; }
		}
	}
}
