/*
 * Imports a legacy drafts table into the reference store as file objects placed under a single
 * drafts folder. ImportItems finds or creates that folder, registers it with the import context
 * and then calls ImportFileObject with the folder's negated id. ImportFileObject runs the
 * recursive tree query built by PrepareQueries, after filling its two placeholders. It then
 * handles one row at a time: it reuses an already mapped object, or it writes the file content to
 * the default file server and creates a new object. Row ids come from the shared _maxOldId
 * counter, and mappings go to the group's importedObjects and to _context.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using SelroLia.DOCs.Converter.Legacy;
using static SelroLia.DOCs.Converter.Legacy.LegacyGroups;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.Converter.Actions
{
    class ImportDraftObjectsAction : ImportFilesAction
    {
		public ImportDraftObjectsAction(DatabaseGateway SourceDatabase, int SourceRefrence, Guid SourceGroupGuid, string Caption, ImportContext context,
			string pathName, string masterPath, PreviousVersionFileServers FileServers,
			bool ExtractArchives, PreviousVersionArchivators Archivators,
			bool objectAccess, Guid destinationGroupGuid, int parentId)
			: base(SourceDatabase, SourceRefrence, SourceGroupGuid, Caption, context, pathName, masterPath, FileServers, ExtractArchives, Archivators, objectAccess, destinationGroupGuid, parentId)
		{
		}

		protected override void ImportItems(LegacyGroup SourceGroup, int MasterFieldValue, GroupDocs11 ParPlaces, Dictionary<int, ReferenceDataObject> importedDataObjects, 
			ReferenceDataObject dataObject, ReferenceGateway referenceGateway, ParameterGroupCollection groups, DataLoadSettings loadSettings)
		{
			// The fixed class guid serves as both the folder's class and, with id 0, the source
			// key used to look up the folder's mapped destination guid.
			Guid folderClsGuid = new Guid("AB8839F2-6BBD-4D8D-9238-F3928DBA537F");

			if (SourceGroup.importedObjects == null)
			{
				SourceGroup.importedObjects = new LegacyObjects(referenceGateway.Database, SourceGroup.OldGuid, SourceGroup.NewGuid);
			}

			Guid folderGuid = FindNewGuid(SourceGroup, new GuidKey(0, folderClsGuid));

			// Existing-object search is switched on only for the folder lookup. The flag remembers
			// whether it was off, so the original setting can be put back before the drafts
			// themselves are imported.
			bool resettedSearchObj = false;
			if (SearchExistingObjects != true)
			{
				SearchExistingObjects = true;
				resettedSearchObj = SearchExistingObjects;
			}

			ReferenceDataObject folder = FindDestinationObject(referenceGateway, loadSettings, folderGuid);

			if (folder == null)
			{
				// CreateFile is given the master group id in negative form. The class, group and
				// parameter ids of the result are made positive below, before AddRecord, because
				// the record must be stored with positive ids.
				folder = CreateFile(SourceGroup, -groups.GetMasterGroup().Key.Id, 0, folderClsGuid, new Guid("5DC9C6C0-42E4-4D93-A36B-13641771C57C"), 0,
						0, 1, Properties.Resources.Drafts, Properties.Resources.Drafts, Properties.Resources.DraftsFolder, "", "");

				if (folder == null)
				{
					return;
				}

				folder.ClassId = Math.Abs(folder.ClassId);
				folder.GroupId = Math.Abs(folder.GroupId);

				foreach (Parameter fp in folder.Parameters)
				{
					fp.ParameterId = Math.Abs(fp.ParameterId);
				}

                // The folder is read back by the guid AddRecord returns, so that the following
                // steps work on the stored object with its real key rather than the in-memory
                // draft.
                var key = referenceGateway.AddRecord(folder, groups, null, null, true, false);
                folder = FindDestinationObject(referenceGateway, loadSettings, key.Guid);
            }
			else if (_context.FindNewObject(folder.Key.Id, -groups.GetMasterGroup().Key.Id, ImportedObjectType.Object) == 0)
			{
				_context.RegisterCompleteImportedObject(new GuidKey(0, folder.Key.Guid), -groups.GetMasterGroup().Key.Id, folder.Key.Id, ImportedObjectType.Object);
			}

			if (folder != null)
			{
				_context.RegisterFileServer(folder.Key.Id, defaultFileServerID);
				// The id is negated before the call, so ImportFileObject sees a negative
				// parentFileId and alterParentId and uses them as the parent of top-level rows
				// that have no parent of their own.
				folder.Key.Id = -folder.Key.Id;
				
				if (resettedSearchObj)
				{
					SearchExistingObjects = !resettedSearchObj;
				}

				ImportFileObject(null, SourceGroup, MasterFieldValue, ParPlaces, importedDataObjects, folder, referenceGateway, groups, folder.Key.Id, loadSettings);
			}

			return;
		}

		/// <summary>
		/// The base query is built with parent id 0 whatever parentId is passed in. Its select text
		/// is then replaced by a recursive CTE whose {0} is the root ParentID and whose {1} is the
		/// path prefix; ImportFileObject fills both with string.Format.
		/// </summary>
		protected override GroupDocs11 PrepareQueries(LegacyGroup SourceGroup, int HasParameter, ReferenceGateway referenceGateway, ParameterGroupCollection groups, int parentId)
		{
			GroupDocs11 par = base.PrepareQueries(SourceGroup, HasParameter, referenceGateway, groups, 0);
			
			par.ClearSelect();

			// The CTE walks down from the rows whose ParentID, null counted as 0, equals {0}. Each
			// level appends a backslash and FileName, or the trimmed Name when FileName is empty.
			// For example, prefix 'D:\x\', root 'A' and child file 'b.dwg' give 'D:\x\A\b.dwg'.
			// Ordering by level puts parents before their children, and NodeType 1 or 2 yields
			// class -1.
			par.Select = "DECLARE @ParentID int; " +
						"\r\nDECLARE @FilePath varchar(max); " +
						"\r\nSET @ParentID = {0}; " +
						"\r\nSET @FilePath = '{1}'; \r\n" +
						"WITH treea (DraftID, parentid, [level], fullPath) AS \r\n" +
						"(\r\n" +
						"	SELECT DraftID, ParentID, 0, " +
						"		   @FilePath + ISNULL(CASE WHEN ISNULL([FileName], '') = '' " +
						"							   THEN LTRIM(RTRIM(Name)) " +
						"							   ELSE [FileName] END, '') \r\n" +
						"	FROM [92F9D66D67864F0EA3FB5589ADBCEEF2]\r\n" +
						"	WHERE ISNULL(ParentID, 0) = @ParentID and DraftID > 0 \r\n" +
						"UNION ALL \r\n" +
						"	SELECT a.DraftID, a.parentID, ta.[level] + 1, \r\n" +
						"		ta.fullPath + '\\' + ISNULL(CASE WHEN ISNULL(a.[FileName], '') = '' " +
						"										 THEN LTRIM(RTRIM(a.Name)) " +
						"										 ELSE a.[FileName] END, '')" +
						"	FROM [92F9D66D67864F0EA3FB5589ADBCEEF2] a " +
						"		JOIN treea ta ON a.ParentID = ta.DraftID" +
						")\r\n" +
						"SELECT a.DraftID as refrencePK, \r\n" +
						"	   0 DocFileID, \r\n" +
						"	   treea.[level], \r\n" +
						"	   fullPath FilePath, \r\n" +
						"	   a.rowguid as guidPK, \r\n" +
						"	   ISNULL(a.ParentID,0) pn_s_ParentID, \r\n" +
						"	   CASE WHEN a.NodeType IN (1, 2) " +
						"			THEN -1 " +
						"			ELSE (SELECT TOP 1 ISNULL(DT.TypeID,0) FROM DocTypes DT " +
						"				  WHERE dbo.ExtractWord(a.[FileName], '.', 2) = DT.FileExtension) " +
						"			END pn_s_ClassID, \r\n" +
						"		NodeType, \r\n" +
						"		ISNULL(a.Name, '') + ISNULL(a.Comment, '') FileTitle, \r\n" +
						"		ISNULL(a.[FileName], '') [FileName], \r\n" +
						"		0 FilePresent, \r\n" +
						"		0 StorageID, \r\n" +
						"		ISNULL(a.DraftID, 0) DraftID, \r\n" +
						"		0 Archived, \r\n" +
						"		0 hasChild, \r\n" +
						"		Picture, \r\n" +
						"		ISNULL(FilePath, '') oldPath, \r\n" +
						"		astr.DocID LinkedDocID, \r\n" +
						"		astr.Docfileid LinkedDocfileid, \r\n" +
						"		astr.[FileName] LinkedFileName, \r\n" +
						"		astr.Archived LinkedArchived, \r\n" +
						"		astr.StorageID LinkedStorageID, \r\n" +
						"		astr.DocType LinkedDocType, \r\n" +
						"		ISNULL(DT.FileExtension, '') LinkedFileExtension, \r\n" +
						"		ISNULL(DT.rowguid, NEWID()) Linkedclassguidguid\r\n" +
						"FROM [92F9D66D67864F0EA3FB5589ADBCEEF2] a  \r\n" +
						"	JOIN treea ON a.DraftID = treea.DraftID \r\n" +
						"	LEFT OUTER JOIN archivestructbase astr ON a.LinkedDocID = astr.DocID\r\n" +
						"	LEFT OUTER JOIN DocTypes DT ON astr.DocType = DT.TypeID " +
						"WHERE a.DraftID > 0\r\n" +
						"ORDER BY treea.[level]";

			par.TableName = "[92F9D66D67864F0EA3FB5589ADBCEEF2]";
			par.KeyField = "DraftID";
			par.MasterField = "DraftID";
			par.MasterTableID = 0;
			par.TableType = 3;
			par.ObjID = SourceGroup;
			par.hasParent = 1;
			par.Caption = "Эскизы";
			// The object count is taken from the same table and key as the query, and the linked
			// child places are cleared, so no linked place is carried over from the base query.
			par.ObjectsCount = GetObjectsCount(par.KeyField, par.TableName);
			par.LinkedParPlacesInfo.Clear();
			_oldID = GetMaxOldID(SourceGroup.OldGuid);

			return par;
		}

		private void ImportFileObject(string externalQuery, LegacyGroup sourceGroup, int masterFieldValue, GroupDocs11 parPlaces,
			Dictionary<int, ReferenceDataObject> importedDataObjects, ReferenceDataObject dataObject, ReferenceGateway referenceGateway,
			ParameterGroupCollection groups, int alterParentId, DataLoadSettings loadSettings)
		{
			int parentFileId = 0;
			if (sourceGroup.importedObjects == null)
			{
				sourceGroup.importedObjects = new LegacyObjects(referenceGateway.Database, sourceGroup.OldGuid, sourceGroup.NewGuid);
			}
			int classId;

			if (dataObject == null)
			{
				dataObject = new ReferenceDataObject();
				dataObject.GroupId = -groups.Find(sourceGroup.NewGuid).Key.Id;
			}
			else
			{
				parentFileId = dataObject.Key.Id;
				// The parameter ids are compared as negated absolute values, so a file-path
				// parameter matches whether its id is stored as positive or negative. When found,
				// its value plus a backslash becomes the path prefix for the query.
				Parameter _tmpParameter = dataObject.Parameters.Find(fp => -Math.Abs(fp.ParameterId) == _parameterIDFilePath);
				if (_tmpParameter != null && !string.IsNullOrEmpty(_tmpParameter.Value.ToString()))
				{
					_masterPath = _tmpParameter.Value.ToString() + "\\";
				}
			}

			_parameterGroup = groups.Find(sourceGroup.NewGuid);

			if (_parameterGroup == null)
			{
				return;
			}

			classId = _parameterGroup.Key.Id;

			// The reader runs on its own SQL connection to the source database on port 1433, and
			// the connection is disposed when the import of this level ends.
			using (SqlDatabaseGateway gateway = DatabaseGateway.CreateSqlGateway(_sourceDatabase.ServerName, _sourceDatabase.DatabaseName, _sourceDatabase.UserName, _sourceDatabase.Password, 1433, 600))
			{
				using (DatabaseSession session = new DatabaseSession(gateway))
				{
					string sql = "";
					// Single quotes are doubled because the prefix is put inside the SQL string
					// literal '{1}'.
					string masterPath = _masterPath == null ? null : _masterPath.Replace("'", "''");

					if (string.IsNullOrEmpty(externalQuery))
					{
						if (parPlaces.hasQueryParameter == 1)
						{
							sql = string.Format(parPlaces.SelectQuery, masterFieldValue, masterPath);
						}
						else
						{
							sql = parPlaces.SelectQuery;
						}
					}
					else if (parPlaces.hasQueryParameter == 1)
					{
						sql = string.Format(externalQuery, masterFieldValue, masterPath);
					}
					else
					{
						sql = externalQuery;
					}

					DbDataReader reader = null;

					try
					{
						reader = session.Database.ExecuteReader(sql, -1, "");

						if (reader.HasRows)
						{
							int guidOrdinal = reader.GetOrdinal("guidPK");
							int refrencal = reader.GetOrdinal("refrencePK");
							int pictureOrdinal = -1;

							int maxID = 0;

							while (reader.Read())
							{
								Guid sourceGuid = guidOrdinal < 0 ? Guid.Empty : reader.GetGuid(guidOrdinal);
								int id = refrencal < 0 ? 0 : reader.GetInt32(refrencal);
								// The post-increment gives this row the counter's current value
								// and moves the shared counter on, so each row processed gets a
								// distinct maxID, which serves as its key in importedDataObjects
								// and in the context.
								maxID = _maxOldId++;
								Guid destinationGuid = FindNewGuid(sourceGroup, new GuidKey(maxID, sourceGuid));
								ReferenceDataObject destinationObj = null;

								if (!importedDataObjects.ContainsKey(maxID))
								{
									if (destinationGuid != Guid.Empty)
									{
										destinationObj = FindDestinationObject(referenceGateway, loadSettings, destinationGuid);
									}

									// A destination object that already exists is only mapped. It
									// gets a context registration and a legacy-object entry, but
									// no new object is created and no file is handled.
									if (destinationObj != null)
									{
										if (_context.FindNewObject(maxID, -_parameterGroup.Key.Id, ImportedObjectType.Object) == 0)
										{
											_context.RegisterCompleteImportedObject(new GuidKey(maxID, sourceGuid), -_parameterGroup.Key.Id, destinationObj.Key.Id, ImportedObjectType.Object);
											sourceGroup.importedObjects.Insert(new LegacyObjects.LegacyObject(sourceGuid, sourceGroup.OldGuid, id,
												sourceGroup.NewGuid, destinationGuid, SourceImport.auto, maxID));
										}
									}
									else
									{
										int objectParentId = 0;
										int haschild = 0;
										int nodeType = 0;
										int storageID = 0;
										int archived = 0;
										int linkedObjID = 0;
										int LinkedDocfileid = 0;
										string fileName = "";
										string filePath = "";
										string fileTitle = "";
										string oldPath = string.Empty;
										byte[] picture = new byte[0];
										Guid _classGuid = Guid.Empty;
										// Columns are read in query order, and null columns are
										// skipped so their defaults stay. Because the Linked*
										// columns come after FileName, StorageID and Archived, a
										// non-null linked value overwrites the draft's own value.
										for (int i = 0; i < reader.FieldCount; i++)
										{
											if (!reader.IsDBNull(i))
											{
												string dbFieldName = reader.GetName(i).ToLower();

												switch (dbFieldName)
												{
													case "pn_s_parentid":
														objectParentId = reader.GetInt32(i);
														break;
													case "pn_s_classid":
														reader.GetInt32(i);
														break;
													case "filepath":
														filePath = ReplaceInvalidSymbolsInPath(reader.GetString(i));
														break;
													case "filename":
														fileName = ReplaceInvalidSymbolsInFile(reader.GetString(i));
														break;
													case "filetitle":
														fileTitle = reader.GetString(i);
														break;
													case "storageid":
														storageID = reader.GetInt32(i);
														break;
													case "haschild":
														haschild = reader.GetInt32(i);
														break;
													case "classguidguid":
														_classGuid = reader.GetGuid(i);
														break;
													case "archived":
														archived = reader.GetInt32(i);
														break;
													case "linkeddocid":
														linkedObjID = reader.GetInt32(i);
														break;
													case "linkeddocfileid":
														LinkedDocfileid = reader.GetInt32(i);
														break;
													case "linkedfilename":
														fileName = ReplaceInvalidSymbolsInFile(reader.GetString(i));
														break;
													case "linkedstorageid":
														storageID = reader.GetInt32(i);
														break;
													case "linkeddoctype":
														reader.GetInt32(i);
														break;
													case "linkedarchived":
														archived = reader.GetInt32(i);
														break;
													case "linkedclassguidguid":
														_classGuid = reader.GetGuid(i);
														break;
													case "oldpath":
														// pictureOrdinal is set only here, so the
														// file-handling block below runs only for rows with
														// a non-null oldpath column.
														pictureOrdinal = i;
														oldPath = reader.GetString(i);
														break;
													case "picture":
														picture = (byte[])reader.GetValue(i);
														break;
													case "nodetype":
														nodeType = reader.GetInt32(i);
														break;

													default:
														int fileNamePID;
														// A column named p_ followed by a number, for
														// example p_12, supplies the file name when that
														// number equals _parameterIDFileName.
														if (dbFieldName.StartsWith("p_") && int.TryParse(dbFieldName.Remove(0, 2), out fileNamePID))
														{
															if (_parameterIDFileName == fileNamePID)
															{
																fileName = reader.GetString(i);
															}
														}
														break;
												}
											}
										}

										if (pictureOrdinal != -1)
										{
											if (String.IsNullOrEmpty(fileName))
											{
												fileName = Path.GetFileName(filePath);
											}

											fileName = ReplaceInvalidSymbolsInFile(fileName);
											filePath = ReplaceInvalidSymbolsInPath(filePath);
											oldPath = ReplaceInvalidSymbolsInPath(oldPath);

											if (nodeType == 1)
											{
												_classGuid = new Guid("5DC9C6C0-42E4-4D93-A36B-13641771C57C");
											}
											else
											{
												// A draft with no content of its own that links to a
												// document creates no object. It is skipped unless
												// the linked file id is positive and already
												// imported; in that case its legacy entry points at
												// the imported object.
												if (picture.Length == 0 && linkedObjID > 0)
												{
													if (LinkedDocfileid <= 0)
													{
													continue;
													}

													GuidKey findKey = _context.FindNewObjectKey(LinkedDocfileid, -_parameterGroup.Key.Id, ImportedObjectType.Object);

													if (findKey == null)
													{
														continue;
													}

													sourceGroup.importedObjects.Insert(new LegacyObjects.LegacyObject(sourceGuid, sourceGroup.OldGuid, id, sourceGroup.NewGuid, findKey.Guid, SourceImport.auto, findKey.Id));
													continue;
												}

												ClassObject fileClass = GetClassByExtension(filePath, fileName, -classId);

												// When the extension resolves to the folder class, a
												// fixed fallback class from the group's classes is
												// used instead.
												if (fileClass.Key.Guid == new Guid("5DC9C6C0-42E4-4D93-A36B-13641771C57C"))
												{
													fileClass = FirstOrDefaultClass(sourceGroup, _classes, new Guid("E440761F-2D0F-465E-A2B7-641427901C9A"), classId);  //ClassGuid
												}

												_classGuid = fileClass.Key.Guid;

												string _fileName = fileName;
												string _fileExtension = fileClass.GetFileExtension();

												// A name without an extension takes the class's
												// extension. For example, 'plan' with the extension
												// 'dwg' becomes 'plan.dwg'.
												if (!System.IO.Path.HasExtension(fileName) && _fileExtension.Length > 0)
												{
													fileName = Path.ChangeExtension(fileName, _fileExtension);
												}

												var impfs = fileServers.previousservers.FirstOrDefault(pfs => pfs.fileServerID == 0);
												// The parent directory of the server's realPath is
												// created when missing; a root path with no parent
												// is used as it is.
												DirectoryInfo info = System.IO.Path.GetDirectoryName(impfs.realPath) == null ? new DirectoryInfo(impfs.realPath) : new DirectoryInfo(System.IO.Path.GetDirectoryName(impfs.realPath));
												if (!info.Exists)
												{
													info.Create();
												}

												if (picture.Length != 0)
												{
													string _filePath = Path.Combine(impfs.realPath, fileName);

													if (!Directory.Exists(Path.GetDirectoryName(_filePath)))
													{
														DirectoryInfo fileDirInfo = new DirectoryInfo(Path.GetDirectoryName(_filePath));
														fileDirInfo.Create();
													}

													// An existing file is never overwritten, so the
													// first draft written under a given name keeps its
													// content. filePath is then updated to the name with
													// the added extension.
													if (!File.Exists(_filePath))
													{
														FileStream file = File.Open(_filePath, FileMode.Create, FileAccess.Write, FileShare.None);
														file.Write(picture, 0, picture.Length);
														file.Close();
													}

													filePath = filePath.Replace(_fileName, fileName);
												}
												else
												{
													// Попытка определить путь к файлу по полю FilePath (oldPath)
													string oldFileSubDir = string.Empty;
													try
													{
														if (!string.IsNullOrEmpty(oldPath))
														{
															oldFileSubDir = Path.GetDirectoryName(oldPath);
														}
													}
													catch (ArgumentException)
													{ }
													catch (PathTooLongException)
													{ }

													// получить идентификатор файлового сервиса по умолчанию нет возможности
													// поэтому взять первый (0 - создается по умолчанию всегда), 
													if (!String.IsNullOrEmpty(oldFileSubDir) && File.Exists(Path.Combine(Path.GetDirectoryName(oldPath), fileName)))
													{
														string _filePath = Path.Combine(impfs.realPath, fileName);

														if (!File.Exists(_filePath))
														{
															File.Copy(Path.Combine(Path.GetDirectoryName(oldPath), fileName), _filePath, false);
														}
													}
												}
											}
										}

										string _destinationFileName = fileName;
										string _destinationFilePath = filePath;

										CorrectFileName(fileName, filePath, out _destinationFileName, out _destinationFilePath);

										// Parent precedence: the row's own parent first, then
										// alterParentId, then a negative parentFileId. Top-level
										// rows under the drafts folder therefore get the folder's
										// negated id.
										if (alterParentId != 0 && objectParentId == 0)
										{
											objectParentId = alterParentId;
										}

										if (parentFileId < 0 && objectParentId == 0)
										{
											objectParentId = parentFileId;
										}

										// The seventh CreateFile argument is the linked document
										// id when there is one, and the row's maxID otherwise.
										if (linkedObjID > 0)
										{
											destinationObj = CreateFile(sourceGroup, -classId, id, sourceGuid, _classGuid, objectParentId, linkedObjID, storageID, fileName, _destinationFilePath, fileTitle, "", _destinationFileName);
										}
										else
										{
											destinationObj = CreateFile(sourceGroup, -classId, id, sourceGuid, _classGuid, objectParentId, maxID, storageID, fileName, _destinationFilePath, fileTitle, "", _destinationFileName);
										}

										if (destinationObj != null)
										{
											var existsObj = FindExistingByPath(destinationObj, referenceGateway);

											// An object already stored at the same path is mapped
											// in the context, and the rest of the row is skipped,
											// including children and file import.
											if (existsObj != null)
											{
												if (_context.FindNewObject(maxID, -_parameterGroup.Key.Id, ImportedObjectType.Object) == 0)
												{
													_context.RegisterCompleteImportedObject(new GuidKey(maxID, existsObj.Key.Guid), -_parameterGroup.Key.Id, existsObj.Key.Id, ImportedObjectType.Object);
												}
												continue;
											}
											else if (destinationObj.ClassId != -1)
											{
												importedDataObjects.Add(maxID, destinationObj);
											}

											RaiseMessage(0, 0);
										}


										// The query always returns 0 for hasChild, so rows from it
										// never recurse. Other places that set it recurse once per
										// linked place, passing this row's id as the master value
										// and its maxID as alterParentId.
										if (haschild > 0)
										{
											foreach (GroupDocs11 parPlace in parPlaces.LinkedParPlacesInfo)
											{
												ImportFileObject(String.Empty, parPlace.ObjID, id, parPlace, importedDataObjects, destinationObj, referenceGateway, groups, maxID, loadSettings);
											}
										}

										if (destinationObj != null)
										{
											// A positive archived value sends the object to the
											// archive import path; every other object goes to the
											// complex-file import.
											if (archived > 0)
											{
												ImportArchivedFile(sourceGroup, destinationObj, importedDataObjects, archived, _destinationFileName, referenceGateway);
											}
											else
											{
												ImportComplexFile(sourceGroup, destinationObj, importedDataObjects, _destinationFileName, referenceGateway);
											}
										}

									}
								}
							}
						}
					}
					finally
					{
						// The reader is closed even when a row throws, before the session and the
						// gateway are disposed.
						if (reader != null)
						{
							reader.Close();
						}
					}
				}
			}
		}
    }
}
