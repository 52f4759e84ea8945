/*
 * Restores storage folders from a files backup. It reads the ServerList that the backup action
 * filled on the same BackupParameters and rebuilds each backup folder path the same way. For each
 * executed storage, the current folder is moved aside to a sibling named Bcopy and the backup tree
 * is copied in. Bcopy is used to roll back if the copy fails, and is removed afterwards.
 */
using System;
using System.Data.Common;
using System.IO;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.FileServerConfig;

namespace SelroLia.DOCs.DatabaseToolkit
{
	public class RestoreFilesAction : BackupFilesAction
	{
		public RestoreFilesAction(BackupParameters backup) 
            : base(backup)
		{
		}

		public override void Run()
		{
			if (String.IsNullOrEmpty(_backup.Name))
				return;

			ToolkitLogger.NLog.Trace(string.Format("{0}", "RestoreFilesAction"));
			ToolkitLogger.NLog.Trace(string.Format("Backup name: '{0}'", _backup.Name));
            foreach (BackupParameters.BackupStorage backupStorage in _backup.ServerList)
			{
				ToolkitLogger.NLog.Trace(string.Format("Storage executed: '{0}'", backupStorage.Executed));
                if (backupStorage.Executed)
                {
	                string backupName = _backup.Name;
	                if (backupName.ToLowerInvariant().EndsWith(".sql") || backupName.ToLowerInvariant().EndsWith(".bak"))
	                {
		                backupName = backupName.Substring(0, backupName.Length - 4);
	                }
	                string backupPathDir = Path.Combine(_backup.Path, Path.Combine(backupName, backupStorage.Storage.Name));
	                ToolkitLogger.NLog.Trace(string.Format("Backup path: '{0}'", backupPathDir));
                    // The storage folder is created first so it can be moved aside even if it was
                    // missing.
                    if (!Directory.Exists(backupStorage.Storage.Path))
	                {
						Directory.CreateDirectory(backupStorage.Storage.Path);
	                }

                    if (Directory.Exists(backupStorage.Storage.Path) && Directory.Exists(backupPathDir))
                    {
                        // Bcopy sits beside the storage folder; for example, E:\Data\Main gives
                        // E:\Data\Bcopy. A leftover Bcopy from an earlier run is deleted so the
                        // move can succeed.
                        var destBackupPathDir = Path.Combine(Directory.GetParent(backupStorage.Storage.Path).ToString(), "Bcopy");
                        if (Directory.Exists(destBackupPathDir))
                        {
                            Directory.Delete(destBackupPathDir, true);
                        }

                        Directory.Move(backupStorage.Storage.Path, destBackupPathDir);
                        Directory.CreateDirectory(backupStorage.Storage.Path);
                        try
                        {
                            DirectoryCopy(backupPathDir, backupStorage.Storage.Path);
                        }
                        catch
                        {
                            Directory.Delete(backupStorage.Storage.Path, true);
                            Directory.Move(destBackupPathDir, backupStorage.Storage.Path);
                            throw;
                        }
                        finally
                        {
                            // After a rollback Bcopy no longer exists; after a successful copy it
                            // holds the old contents and is discarded.
                            if (Directory.Exists(destBackupPathDir))
                            {
                                Directory.Delete(destBackupPathDir, true);
                            }
                        }
                    }


                }
			}
		}

		public override string ToString()
		{
			return string.Format(Properties.Resources.RestoringFilesBackup);
		}
	}
}
