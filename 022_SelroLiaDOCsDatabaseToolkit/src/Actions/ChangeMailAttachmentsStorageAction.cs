/*
 * Moves mail attachment bodies between the Body column and a folder on disk. In the DB-to-disk
 * path, every non-null body is written to a file named by its PK, and then Body is cleared on all
 * rows. In the disk-to-disk path, every file in the old folder is moved into the new one. In the
 * disk-to-DB path, each row's file is read from the old folder into Body, and the files are
 * deleted only after all updates have run.
 */
using System;
using System.Collections.Generic;
using System.IO;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseToolkit.Properties;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class ChangeMailAttachmentsStorageAction : SetupAction
	{
		private bool _saveOnDisk;
		private string _folderPath;
		private string _oldFolderPath;

		public ChangeMailAttachmentsStorageAction(bool saveOnDisk, string folderPath, string oldFolderPath)
		{
			_saveOnDisk = saveOnDisk;
			_folderPath = folderPath;
			_oldFolderPath = oldFolderPath;
		}

		protected override void Run(DatabaseSession session)
		{
			if (_saveOnDisk)
			{
				// The target folder must already exist; it is not created.
				if (!Directory.Exists(_folderPath))
					throw new DirectoryNotFoundException(_folderPath);

				// An empty old path means attachments are still in the database, so they are
				// exported rather than moved.
				if (String.IsNullOrEmpty(_oldFolderPath))
				{
					using (var reader = SelectQueryBuilder.Create(SystemTables.MailAttachedFiles, Database)
						.AddFields<Fields.MailAttachedFiles>(Fields.MailAttachedFiles.PK, new [] { Fields.MailAttachedFiles.ParentId, Fields.MailAttachedFiles.Body })
						.ExecuteReader())
					{
						while (reader.Read())
						{
							int id = reader.GetInt32(0);
							reader.GetInt64(1);
							object dataObj = reader.GetValue(2);

							// Rows with a NULL body get no file.
							if (!(dataObj is DBNull))
							{
								byte[] data = (byte[])dataObj;

								// The file name is the PK as decimal text, for example id 42
								// becomes "<folder>\42". The reverse path looks for the same name.
								File.WriteAllBytes(Path.Combine(_folderPath, id.ToString()), data);
							}
						}
					}

					// Runs with CommandTimeout fixed at 1800. The update has no WHERE clause, so
					// Body becomes NULL on every row after export.
					using (new FixValue<int>(Database, "CommandTimeout", 1800, true))
						UpdateQueryBuilder.Create(SystemTables.MailAttachedFiles, Database)
							.SetFieldValue<Fields.MailAttachedFiles>(Fields.MailAttachedFiles.Body, "NULL")
							.ExecuteNonQuery();
				}
				else
				{
					if (!Directory.Exists(_oldFolderPath))
						throw new DirectoryNotFoundException(_oldFolderPath);

					// File.Move throws if a file of the same name already exists in the target
					// folder, leaving the rest unmoved.
					string[] files = Directory.GetFiles(_oldFolderPath);
					foreach (string file in files)
						File.Move(file, Path.Combine(_folderPath, Path.GetFileName(file)));
				}
			}
			else
			{
				var selectIdsQuery = SelectQueryBuilder.Create(SystemTables.MailAttachedFiles, Database)
					.AddFields<Fields.MailAttachedFiles>(Fields.MailAttachedFiles.PK, new[] { Fields.MailAttachedFiles.ParentId, Fields.MailAttachedFiles.Body });

				// IDs are collected and the reader is closed before any update is issued on the
				// same database.
				List<string> filesToDelete = new List<string>();
				List<Int32> ids = new List<int>();

				using (var reader = selectIdsQuery.ExecuteReader())
				{
					while (reader.Read())
					{
						ids.Add(reader.GetInt32(0));
					}
				}

				foreach (Int32 id in ids)
				{
					string sourcePath = Path.Combine(_oldFolderPath, id.ToString());
					// Rows with no matching file keep their current Body.
					if (File.Exists(sourcePath))
					{
						byte[] data = File.ReadAllBytes(sourcePath);
						filesToDelete.Add(sourcePath);
						UpdateQueryBuilder.Create(SystemTables.MailAttachedFiles, Database)
							.SetFieldValue<Fields.MailAttachedFiles>(Fields.MailAttachedFiles.Body, Database.Escape(data))
							.WithTerm<Fields.MailAttachedFiles>(Fields.MailAttachedFiles.PK, "=", id)
							.ExecuteNonQuery();
					}
				}

				// Files are removed only after every update succeeded. An exception earlier leaves
				// all source files in place.
				foreach (string fileName in filesToDelete)
					File.Delete(fileName);
			}
		}

		public override string ToString()
		{
			return Properties.Resources.MailAttachmentsMoving;
		}

		public override bool Visible { get { return true; } }
	}
}
