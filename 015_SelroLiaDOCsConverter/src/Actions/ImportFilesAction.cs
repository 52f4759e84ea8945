/*
 * Imports file records from a legacy source database into a destination file reference, turning
 * each legacy document row into a ReferenceDataObject and saving them in pages. PrepareQueries
 * fills the file-server providers, the negated parameter ids and the id counter; ImportObject then
 * runs ImportItems, which hands a SQL text to ImportFileObject. ImportFileObject reads the rows,
 * builds objects through CorrectFileName and CreateFile, recurses for rows that report children,
 * and expands complex-file folders and archives on disk through ImportDirectory. The counter
 * _maxOldId, the lowercase path set _relativePathName and the fileServers.previousFiles map are
 * shared by all of these steps and keep ids, paths and GUIDs unique for the whole run.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using SelroLia.DOCs.Converter.Legacy;
using static SelroLia.DOCs.Converter.Legacy.LegacyObjects;
using SelroLia.DOCs.Converter.OldDatabaseMetods;
using SelroLia.DOCs.Converter.Properties;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.FileServerConfig;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.Queries.Entities;
using SelroLia.DOCs.Server.Common;
using SelroLia.DOCs.DatabaseObjects.Cache.References;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.Converter.Legacy.LegacyGroups;

namespace SelroLia.DOCs.Converter.Actions
{
	/// <summary>
	/// Описывает операцию по импорту файлов.
	/// </summary>
	class ImportFilesAction : ImportRefrenceObjectsAction
	{
		/// <summary>
		/// Конструктор действия импорта файлов.
		/// </summary>
		/// <param name="SourceDatabase">Исходная БД.</param>
		/// <param name="SourceRefrence">Исходный раздел.</param>
		/// <param name="SourceGroupGuid">GUID исходного раздела в старом формате.</param>
		/// <param name="Caption">Название действия.</param>
		/// <param name="objectAccess">Признак того, что используется разграничение доступа на объекты.</param>
		/// <param name="parentId">Идентификатор родительского объекта.</param>
		public ImportFilesAction( DatabaseGateway SourceDatabase, int SourceRefrence,
			Guid SourceGroupGuid, string Caption, ImportContext context, string pathName, string masterPath,
			PreviousVersionFileServers FileServers, bool ExtractArchives, PreviousVersionArchivators Archivators,
			bool objectAccess, Guid destinationGroupGuid, int parentId )
			: base( SourceDatabase, SourceRefrence, SourceGroupGuid, Caption, context, objectAccess, destinationGroupGuid, 2 )
		{
			// A non-empty master path gets a trailing backslash because the SQL builds paths by
			// plain concatenation (@FilePath + name). For example, "C:\Docs" becomes "C:\Docs\",
			// and a document "Plan" then yields "C:\Docs\Plan".
			if( !string.IsNullOrEmpty( masterPath ) )
			{
				this._masterPath = masterPath + "\\";
			}
			else
			{
				this._masterPath = string.Empty;
			}
			this._sourceGroupGuid = SourceGroupGuid;
			this._context = context;
			this.fileServers = FileServers;
			// The shared context gets a source provider built over the same previous-version
			// server list this action keeps in fileServers.
			this._context.SourceFileProvider = new PreviousVersionLocalStorageFileProvider( this.fileServers );
			this._extractArchives = ExtractArchives;
			this.archivators = Archivators;
			this._objectAccess = objectAccess;

			findObjectstTroughLegacy = true;
			// When it is greater than zero, ImportItems adds a filter on it, so the top-level
			// query returns at most that one DocID.
			this._parentId = parentId;
		}

		/// <summary>
		/// Заполняет провайдеры доступа к файловым серверам
		/// </summary>
		/// <param name="groupsGateway"></param>
		private void InitializeDestinationFileProviders( ParameterGroupsGateway groupsGateway )
		{
			// Without the system FileServers group no providers are added and defaultFileServerID
			// stays 0, so CreateFile then writes 0 as the server id of every object.
			var fileServerParameterGroup = groupsGateway.GetParameterGroup( SystemParameterGroups.FileServers, true );
			if( fileServerParameterGroup == null )
				return;

			var fileServerParameterGroupCollection = groupsGateway.GetParameterGroupTree( fileServerParameterGroup.Key,
					LoadChildParameterGroupsMode.All, true, true );

			// All server records are loaded with the default settings of the whole server group
			// tree, so each record carries the parameters that are searched below.
			var loadsettings = GetDefaultLoadSettings( fileServerParameterGroupCollection );
			var fileservers = new ReferenceGateway( groupsGateway, fileServerParameterGroup ).GetReferenceData( loadsettings, -1, 0, false );

			var defaultParameter = fileServerParameterGroup.Parameters.Find( "DefaultServer" );
			var placeParameter = fileServerParameterGroup.Parameters.Find( "Storage" );

			// The local server configuration is read so that the Storage value of each server
			// record can be matched by name to a configured storage path.
			var fileServerConfig = new FileServerConfiguration();
			fileServerConfig.Load();

			fileservers.SingleOrDefault( obj => (bool)obj.Parameters.SingleOrDefault( p => p.ParameterId == defaultParameter.Key.Id ).Value );

			foreach( var referenceDataObject in fileservers )
			{
				// Each server record is expected to carry the Storage parameter. If it is missing,
				// SingleOrDefault yields null and reading Value throws before any storage lookup.
				string fileServerPlace = referenceDataObject.Parameters.SingleOrDefault( p => p.ParameterId == placeParameter.Key.Id ).Value.ToString();
				var storage = fileServerConfig.Storages.FirstOrDefault( s => s.Name == fileServerPlace );

				// A single server whose storage name is not in the local configuration stops the
				// whole initialization, including the servers after it in the list.
				if( storage == null )
				{
					throw new InvalidOperationException( "File storage not found" );
				}
				// Only the first record in enumeration order becomes the default. Later records
				// see a non-zero value and leave it unchanged.
				if( this.defaultFileServerID == 0 )
				{
					this.defaultFileServerID = referenceDataObject.Key.Id;
				}
				// PrepareQueries calls this method on each run, so the key check keeps a server id
				// from being added twice to the shared provider dictionary.
				if( !_context.DestinationFileProviders.ContainsKey( referenceDataObject.Key.Id ) )
				{
					_context.DestinationFileProviders.Add( referenceDataObject.Key.Id, new LocalStorageFileProvider( storage.Path ) );
				}
			}
		}
        /// <summary>
        /// Returns the highest legacy docid, or 0 for an empty table because of isnull. For the
        /// drafts group it adds the current identity of the destination files table. For example, a
        /// max docid of 500 and IDENT_CURRENT of 1200 give 1700. Each query runs inside its own
        /// DatabaseSession on the database it targets.
        /// </summary>
        protected override int GetMaxOldID( Guid SourceGroupGuid )
		{
			string query = "Select isnull(max(docid),0) from archivestruct";
			int result = 0;

            using( new DatabaseSession( _sourceDatabase ) )
			{
                result = (int)_sourceDatabase.ExecuteScalar(query, -1);
			}

			if ( SourceGroupGuid == OldGroupsGuid.Drafts )
			{
				query = "select cast (IDENT_CURRENT('files') as int)";
                using (new DatabaseSession(_destinationDatabaseSession.Database))
				{
                    result += (int)_destinationDatabaseSession.Database.ExecuteScalar(query, -1);
				}
			}

			return result;
		}

        /// <summary>
        /// Adds the legacy max DocId to the largest s_ObjectID already present in the destination
        /// Files table, for every group. Both parts are at least 0, so the sum is at least as large
        /// as either maximum. For example, 500 and 300 give 800, and PrepareQueries then starts
        /// counting new ids at 801.
        /// </summary>
        protected int GetMaxOldID()
        {
            string query = "Select IsNull(Max(DocId),0) From Archivestruct";
            int result = 0;

            using (new DatabaseSession(_sourceDatabase))
            {
                result = (int)_sourceDatabase.ExecuteScalar(query, -1);
            }

            query = "Select IsNull(Max(s_ObjectID),0) From [Files]";
            using (new DatabaseSession(_destinationDatabaseSession.Database))
            {
                result += (int)_destinationDatabaseSession.Database.ExecuteScalar(query, -1);
            }

            return result;
        }
        /// <summary>
        /// Counts the legacy rows through the OldDatabase helper over the given key column and
        /// table. PrepareQueries uses the result as the descriptor's object count.
        /// </summary>
        protected int GetObjectsCount( string keyField, string tableName )
        {
            OldDatabase od = new OldDatabase(_sourceDatabase);
            return od.GetObjectsCount(keyField, tableName);
        }

		/// <summary>
		/// Builds the descriptor of the legacy file table. It also primes the action state that
		/// CreateFile and ImportFileObject rely on: the destination providers, the id counter and
		/// the negated parameter ids.
		/// </summary>
		protected override GroupDocs11 PrepareQueries( LegacyGroup SourceGroup, int HasParameter, ReferenceGateway referenceGateway, ParameterGroupCollection groups, int parentId )
		{
			this.InitializeDestinationFileProviders( this._groupsGateway );

			GroupDocs11 result = new GroupDocs11();
			ParameterGroup group = groups.Find( SourceGroup.NewGuid );

			// The counter is set before the group check, so it is reset to the fresh maximum plus
			// one even when the method returns null.
			_maxOldId = GetMaxOldID() + 1;

			if( group == null )
				return null;

			// Parameter ids are stored negated and fetched only while still 0, so the lookups run
			// once per action instance.
			if( _parameterIDFileServerID == 0 )
			{
				_parameterIDFileServerID = -GetParameterID( groups, SourceGroup, SystemFileReferenceFields.FileServerId );
			}
			if( _parameterIDFilePath == 0 )
			{
				_parameterIDFilePath = -GetParameterID( groups, SourceGroup, SystemFileReferenceFields.Path );
			}
			if( _parameterIDFileName == 0 )
			{
				_parameterIDFileName = -GetParameterID( groups, SourceGroup, SystemFileReferenceFields.Name );
			}
			if( _parameterIDFileTitle == 0 )
			{
				// The title parameter has no named system field here and is located by a fixed
				// GUID.
				_parameterIDFileTitle = -GetParameterID( groups, SourceGroup, new Guid( "262A61A6-CA61-4404-9131-DDB992230C31" ) );
			}

			// The incoming value is overridden. A value of 1 makes ImportFileObject run
			// string.Format on the query, which fills the parent id and master path placeholders.
			HasParameter = 1;

			result.ClearSelect();
			result.Select = SelectQuery;

			// This flag is assigned again further down; the later value 1 is the one that remains.
			result.hasManyGroups = 0;
			result.ParTableID = 0;
			result.TableName = "ArchivestructBase";
			result.KeyField = "docid";
			result.MasterField = "docid";
			result.MasterTableID = 0;
			result.TableType = 3;
			result.ObjID = SourceGroup;
			result.hasParent = 1;
			result.Caption = "Файлы";
			result.hasQueryParameter = HasParameter;
			result.hasManyGroups = 1;
			// The descriptor lists itself as its own linked descriptor. When a row reports
			// children, ImportFileObject therefore recurses with this same descriptor and its
			// SelectQuery for every nested level.
			result.LinkedParPlacesInfo.Add( result );
			result.ObjectsCount = GetObjectsCount( result.KeyField, result.TableName );

			// The starting counter value is also stored in the inherited _oldID field.
			this._oldID = this._maxOldId;

			return result;
		}

		/// <summary>
		/// Returns true if the directory exists and has any subdirectory, or any file other than
		/// excludeFilename (compared case-insensitively) whose name does not start with "~". For
		/// example, a folder that holds only "Report.doc" and "~lock" returns false for the exclude
		/// name "report.doc".
		/// </summary>
		private static bool PathContainsAnything( string path, string excludeFilename )
		{
			if( Directory.Exists( path ) )
			{
				if( Directory.GetDirectories( path ).Length != 0 )
				{
					return true;
				}
				foreach( string filepath in Directory.GetFiles( path ) )
				{
					string filename = Path.GetFileName( filepath );
					if( ( ( filename.ToLower() != excludeFilename.ToLower() ) && ( ( !( filename ).Substring( 0, 1 ).StartsWith( "~" ) ) ) ) )
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Mirrors a directory tree as file objects and returns them keyed by their new ids. An
		/// object for the directory itself is created first. Then each subdirectory recurses with
		/// that object as the parent, and then each file gets a class chosen by its extension.
		/// Objects already found at the same path in the destination are only mapped in the context
		/// and are not returned.
		/// </summary>
		protected Dictionary<int, ReferenceDataObject> ImportDirectory( LegacyGroup sourceGroup, string path, string excludeFileName, ReferenceClassesInfo classes,
				int fileServerID, int groupId, int s_ParentID, ReferenceDataObject checkDataObject, string relativePath, bool createEmptyDir, ReferenceGateway referenceGateway )
		{
			Dictionary<int, ReferenceDataObject> complexFileDataObjects = new Dictionary<int, ReferenceDataObject>();
			if( Directory.Exists( path ) )
			{
				// The file parameters come from the object the directory belongs to. For nested
				// calls this is the folder object created one level up, found by its key GUID.
				PreviousVersionFileParams fileParameters = this.fileServers.GetFile( checkDataObject.Key.Guid );

				int DocFileID = 0;

				// Each new object takes the next value of the shared counter, so ids stay unique
				// across all recursion levels and rows.
				int id = this._maxOldId++;
				string filetitle = "";
				string filename = Path.GetDirectoryName( path );
				string changedFileName = null;

				if( fileParameters != null )
				{
					DocFileID = fileParameters.fileid;

					Parameter destinationDirectoryParameter = checkDataObject.Parameters.Find( Parameter =>
					{
						return Parameter.ParameterId == _parameterIDFilePath;
					} );

					if( destinationDirectoryParameter == null )
					{
						throw new InvalidOperationException( "_parameterIDFilePath not found" );
					}

					// At the top level the folder name is built from the ComplexFileFolder
					// resource pattern next to the original file's path. Nested levels instead
					// append their relative path to the directory of the parent object's path.
					if( string.IsNullOrEmpty( relativePath ) )
					{
						var newFilename = string.Format( SelroLia.DOCs.Converter.Properties.Resources.ComplexFileFolder, fileParameters.changedFileName );
						filetitle = string.Format( SelroLia.DOCs.Converter.Properties.Resources.ComplexFileFolder, fileParameters.filetitle );
						filename = Path.Combine( Path.GetDirectoryName( destinationDirectoryParameter.Value.ToString() ), newFilename );
						changedFileName = newFilename;
					}
					else
					{
						filetitle = relativePath;
						filename = Path.Combine( Path.GetDirectoryName( destinationDirectoryParameter.Value.ToString() ), relativePath );
					}
				}

                var newFileObject = CreateFile( sourceGroup, groupId, id, Guid.NewGuid(), new Guid( "5DC9C6C0-42E4-4D93-A36B-13641771C57C" ), s_ParentID, DocFileID,
							fileServerID, Path.GetFileName( fileParameters.changedFileName ), filename, filetitle, relativePath, changedFileName );

				if( newFileObject == null )
					return complexFileDataObjects;

				// Objects with class id -1 are created but not collected, here and in the loops
				// below.
				if( newFileObject.ClassId != -1 )
				{
					complexFileDataObjects.Add( id, newFileObject );
				}

				string[] pathArray = Directory.GetDirectories( path );
				for( int i = 0; i < pathArray.Length; i++ )
				{
					string localPath = Path.GetFileName( pathArray[i] );

					// The child call gets this folder's id as its parent and the combined relative
					// path. At the top level relativePath is "", so Path.Combine("", "sub") gives
					// "sub".
					foreach( KeyValuePair<int, ReferenceDataObject> ChildComplexFileDataObject in ImportDirectory( sourceGroup,
													Path.Combine( path, localPath ), null, classes, fileServerID, groupId,
													id, newFileObject, Path.Combine( relativePath, localPath ), createEmptyDir, referenceGateway ) )
					{
						if( ChildComplexFileDataObject.Value.ClassId != -1 )
						{
							complexFileDataObjects.Add( ChildComplexFileDataObject.Key, ChildComplexFileDataObject.Value );
						}
					}
				}

				pathArray = Directory.GetFiles( path );
				for( int i = 0; i < pathArray.Length; i++ )
				{
					string fileObjectPath = pathArray[i];
					string fileObjectName = Path.GetFileName( fileObjectPath );
					// The excluded name (the main file of a complex file) and files starting with
					// "~" are skipped. A null exclude name skips nothing by name.
					if( ( excludeFileName == null || fileObjectName.ToLower() != excludeFileName.ToLower() ) && !fileObjectName.StartsWith( "~" ) )
					{
						Guid classguid = default( Guid );
						int id1 = this._maxOldId++;

						var newClass = GetClassByExtension( path, fileObjectPath, groupId );

						classguid = newClass.Key.Guid;

						string changedFileName1 = fileObjectName;
						string filePath1 = filename;
						// The corrected name is passed on as the object's title, while the stored
						// path and the name use the original file name.
						CorrectFileName( fileObjectName, filename, out changedFileName1, out filePath1 );
						ReferenceDataObject newComplexFileDataObject = CreateFile( sourceGroup, groupId, id1, Guid.NewGuid(), classguid, id, DocFileID,
							fileServerID, fileObjectName, Path.Combine( filename, fileObjectName ), changedFileName1, relativePath, null );

						if( newComplexFileDataObject != null )
						{
							// If the destination already holds an object with this path, the new
							// id is only mapped to that object in the context, and only when the
							// context does not know it yet.
							ReferenceDataObject alreadyImportedObject = FindExistingByPath( newComplexFileDataObject, referenceGateway );

							if( alreadyImportedObject != null )
							{
								if( this._context.FindNewObject( alreadyImportedObject.Key.Id, -this._parameterGroup.Key.Id, ImportedObjectType.Object ) == 0 )
								{
									this._context.RegisterCompleteImportedObject( new GuidKey( id1, alreadyImportedObject.Key.Guid ), -this._parameterGroup.Key.Id, alreadyImportedObject.Key.Id, ImportedObjectType.Object );
								}
							}
							else if( newComplexFileDataObject.ClassId != -1 )
							{
								complexFileDataObjects.Add( id1, newComplexFileDataObject );
							}

						}
					}
				}
				// When exactly one object was collected, for example the folder itself with no
				// accepted contents, nothing is returned unless createEmptyDir is set. Every
				// caller in this class passes false.
				if( !createEmptyDir && complexFileDataObjects.Count == 1 )
				{
					complexFileDataObjects.Clear();
				}
			}
			return complexFileDataObjects;
		}

		/// <summary>
		/// Picks the class whose file extension matches the file's extension, ignoring case. If
		/// none exists, it creates a new file class for that extension through
		/// ImportOneFilesClassAction and returns that class.
		/// </summary>
		protected SelroLia.DOCs.Data.ClassObject GetClassByExtension( string path, string fileName, int GroupId )
		{
			string Extension = Path.GetExtension( Path.Combine( path, fileName ) );
			// Only the leading dot is removed, so ".pdf" becomes "pdf". A file without an
			// extension gives "", which only matches a class whose extension is empty.
			if( Extension.IndexOf( "." ) >= 0 )
			{
				Extension = Extension.Remove( Extension.IndexOf( "." ), 1 );
			}
			var classObject = _classes.Classes.Find( ClassObject =>
				{
					return string.Compare( ClassObject.GetFileExtension(), Extension, true ) == 0;
				} );

			if( classObject != null )
				return classObject;


			Guid newclassguid = Guid.NewGuid();
			ImportOneFilesClassAction importOneFiles = new ImportOneFilesClassAction(
					   _sourceDatabase, GroupId, _sourceGroupGuid, Properties.Resources.Type, new ImportContext( Database, ImportMode.NewInstance, fileName, false )
					   {
						   LegacyLinks = this._context.LegacyLinks
					   }, this._objectAccess, SystemParameterGroups.Files );

			importOneFiles.SetClassParameters( newclassguid, 0, string.Format( "{0}.\"{1}\"", Properties.Resources.File, Extension ), string.Format( "{0}.{1}", Properties.Resources.File, Extension ),
				true, Extension, "", 0, 0, false, false, 0, true );
			// The import returns an updated class set that replaces _classes. Later lookups by
			// extension therefore find the new class and do not create it again.
			_classes = importOneFiles.Import( this._destinationDatabaseSession );

			return this._classes.Classes.Find( ClassObject =>
				{
					return ( ( ClassObject.Key.Guid == newclassguid ) );
				} );
		}

		/// <summary>
		/// Expands a complex file whose extra files sit in a "_tfd&lt;fileid&gt;" directory on the
		/// legacy server. The directory is imported only if it holds something besides the main
		/// file, and the resulting objects are added to importedDataObjects.
		/// </summary>
		protected void ImportComplexFile( LegacyGroup SourceGroup, ReferenceDataObject CheckdataObject, Dictionary<int, ReferenceDataObject> importedDataObjects, string changedFileName, ReferenceGateway referenceGateway )
		{
			Guid newObjectGuid = CheckdataObject.Key.Guid;
			int s_ParentID = CheckdataObject.ParentId;
			PreviousVersionFileParams fileParameters = null;
			// Nothing happens when the object's key GUID is not in previousFiles, when the server
			// path is empty, or when the "_tfd" directory does not exist.
			this.fileServers.previousFiles.TryGetValue( newObjectGuid, out fileParameters );
			if( fileParameters != null )
			{
				string oldFilename = fileParameters.oldFileName;

				string path = this.fileServers.GetPath( fileParameters.fileServerID );
				if( !string.IsNullOrEmpty( path ) )
				{
					if( Directory.Exists( Path.Combine( path, string.Format( "_tfd{0}", fileParameters.fileid ) ) ) )
					{
						path = Path.Combine( path, string.Format( "_tfd{0}", fileParameters.fileid ) );

						if( PathContainsAnything( path, oldFilename ) )
						{
							foreach( KeyValuePair<int, ReferenceDataObject> ChildComplexFileDataObject in ImportDirectory( SourceGroup, path,
																fileParameters.oldFileName,
																this._classes, fileParameters.fileServerID,
																CheckdataObject.GroupId, s_ParentID, CheckdataObject, "", false, referenceGateway ) )
							{
								importedDataObjects.Add( ChildComplexFileDataObject.Key, ChildComplexFileDataObject.Value );
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Unpacks a legacy archived file with an external program and imports the unpacked tree.
		/// It runs only when archive extraction is enabled. Every missing piece (archiver, server
		/// 0, file entry, directory, archive file, program or a non-zero exit code) ends the method
		/// without importing anything.
		/// </summary>
		protected void ImportArchivedFile( LegacyGroup SourceGroup, ReferenceDataObject CheckdataObject, Dictionary<int, ReferenceDataObject> importedDataObjects,
				int ArchvatorID, string changedFileName, ReferenceGateway referenceGateway )
		{
			if( this._extractArchives )
			{
				var Archiver = this.archivators.Archivators.Find( archivator =>
				{
					return archivator.archiverID == ArchvatorID;
				} );
				// The caller passes the row's Archived value as ArchvatorID, so that value selects
				// the archiver, and 0 means there is nothing to unpack.
				if( Archiver == null || ArchvatorID == 0 )
					return;

				// The unpack target is always placed under the realPath of the server with id 0,
				// whichever server holds the archive.
				var FileServer = this.fileServers.previousservers.Find( fileServer =>
					{
						return fileServer.fileServerID == 0;
					} );

				if( FileServer == null )
					return;


				Guid newObjectGuid = CheckdataObject.Key.Guid;
				int s_ParentID = CheckdataObject.ParentId;
				PreviousVersionFileParams fileParameters = null;
				this.fileServers.previousFiles.TryGetValue( newObjectGuid, out fileParameters );

				if( fileParameters == null )
					return;

				string oldFilename = fileParameters.oldFileName;

				string path = this.fileServers.GetPath( fileParameters.fileServerID );
				if( !string.IsNullOrEmpty( path ) )
				{
					if( Directory.Exists( Path.Combine( path, string.Format( "_tfd{0}", fileParameters.fileid ) ) ) )
					{
						path = Path.Combine( path, string.Format( "_tfd{0}", fileParameters.fileid ) );
					}
					else
					{
						return;
					}
				}
				else
				{
					return;
				}



				string Fileextension = Path.GetExtension( oldFilename );
				if( Fileextension.IndexOf( "." ) >= 0 )
				{
					Fileextension = Fileextension.Remove( Fileextension.IndexOf( "." ), 1 );
				}
				// Only the trailing extension text is swapped. For example, "doc.doc" with "zip"
				// becomes "doc.zip".
				oldFilename = oldFilename.Substring( 0, oldFilename.Length - Fileextension.Length ) + Archiver.extension;

				// The archive is expected next to the original file, named by swapping the
				// extension as shown above.
				if( !File.Exists( Path.Combine( path, oldFilename ) ) )
					return;

				string unpackPath = "";

				if( FileServer != null )
				{
					unpackPath = Path.Combine( FileServer.realPath, string.Format( "_tfd{0}", fileParameters.fileid ) );
				}

				string unpackOptions = Archiver.unpackOptions;
				// The options string holds the program name followed by its arguments. The split
				// is made right after the first ".exe", ignoring case. For example, "unzip.exe x
				// <Path>\<Archive> -d <Path>" runs "unzip.exe" from the archiver's folder with the
				// remaining text as arguments.
				int index = unpackOptions.IndexOf( ".exe", StringComparison.InvariantCultureIgnoreCase );
				if( index < 0 )
				{
					return;
				}

				string prog = Path.Combine( Archiver.fullPath, unpackOptions.Substring( 0, index + 4 ) );

				unpackOptions = unpackOptions.Substring( index + 4 );

				// The archive placeholder is replaced first because it also contains "<Path>". In
				// the other order, the second replacement would turn it into the unpack directory
				// followed by "\<Archive>".
				unpackOptions = unpackOptions.Replace( @"<Path>\<Archive>", Path.Combine( path, oldFilename ) );
				unpackOptions = unpackOptions.Replace( @"<Path>", unpackPath );

				ProcessStartInfo startInfo = new ProcessStartInfo();
				startInfo.FileName = prog;
				startInfo.CreateNoWindow = true;
				startInfo.WindowStyle = ProcessWindowStyle.Normal;
				startInfo.UseShellExecute = false;
				startInfo.Arguments = unpackOptions;

				if( !String.IsNullOrEmpty( prog ) )
				{
					if( File.Exists( prog ) )
					{
						try
						{
							// The program runs synchronously. WaitForExit blocks until it ends,
							// and any exception while starting or waiting makes the method return
							// quietly.
							Process process = Process.Start( startInfo );
							if( process != null )
							{
								process.WaitForExit();
								if( process.ExitCode != 0 )
								{//if error expanding - break
									return;
								}
							}
						}
						catch
						{
							return;
						}
					}
					else
					{
						return;
					}
				}
				else
				{
					return;
				}

				// The unpacked tree is imported with an empty exclude name and file server id 0,
				// under the same parent as the archived object.
				if( Directory.Exists( unpackPath ) )
				{
					foreach( KeyValuePair<int, ReferenceDataObject> ChildComplexFileDataObject in ImportDirectory( SourceGroup, unpackPath,
								"", this._classes, 0,
								CheckdataObject.GroupId, s_ParentID, CheckdataObject, "", false, referenceGateway ) )
					{
						importedDataObjects.Add( ChildComplexFileDataObject.Key, ChildComplexFileDataObject.Value );
					}
				}
			}
		}

		/// <summary>
		/// Finds a class by GUID. If none matches, it takes the first non-abstract class of the
		/// group, and in the drafts group only one with the "grb" extension. If that fails too, it
		/// takes any class of the group. Callers pass a negated group id, so it is negated back.
		/// For example, -12 becomes 12. An empty class list gives null.
		/// </summary>
		protected static Data.ClassObject FirstOrDefaultClass( LegacyGroup SourceGroup, ReferenceClassesInfo classes, Guid classguid, int GroupId )
		{
			int groupid = -GroupId;

			var newClass = classes.Classes.Find( ClassObject =>
				{
					return ( ( ClassObject.Key.Guid == classguid ) );
				} );
			if( newClass != null )
				return newClass;

			if( classes.Classes.Count > 0 )
			{
				ClassObject result = null;
				if( SourceGroup.OldGuid == OldGroupsGuid.Drafts )
				{
					result = classes.Classes.FirstOrDefault( g => ( g.GroupId == groupid ) && !g.Abstract && ( g.GetFileExtension().ToLowerInvariant() == "grb" ) );
				}
				else
				{
					result = classes.Classes.FirstOrDefault( g => ( g.GroupId == groupid ) && !g.Abstract );
				}

				if( result == null )
				{
					result = classes.Classes.FirstOrDefault( g => ( g.GroupId == groupid ) );
				}

				return result;
			}

			return null;
		}
        /// <summary>
        /// Returns a class id in negated form, or 0 when no class fits. A positive id from
        /// GetNewClassID is negated, for example 7 becomes -7. A negative one is resolved through
        /// the context's imported classes and then negated. Zero falls back to FirstOrDefaultClass.
        /// </summary>
        protected int GetClassID( LegacyGroup SourceGroup, ReferenceClassesInfo classes, Guid classguid, int GroupId )
		{
			int classId = GetNewClassID( classes, classguid, SourceGroup );

			if( classId == 0 )
			{
				ClassObject folderClass = FirstOrDefaultClass( SourceGroup, classes, classguid, GroupId );
				if( folderClass == null )
					return 0;

				return -folderClass.Key.Id;
			}

			if( classId > 0 )
			{
				classId = -classId;
			}
			else
			{
				classId = -this._context.FindNewObject( classId, SourceGroup.OldId, ImportedObjectType.Class ); ;
			}

			return classId;
		}

		/// <summary>
		/// Builds one file object and records it. A LegacyObject maps the legacy id and GUID to the
		/// new key. Four file parameters are set (title, path, name and server). An entry in
		/// previousFiles keyed by the new GUID lets later calls find the object's file data.
		/// Returns null when that GUID is already in previousFiles.
		/// </summary>
		protected ReferenceDataObject CreateFile( LegacyGroup SourceGroup, int GroupId, int id, Guid guid, Guid classguid, int s_ParentID,
			int DocFileID, int StorageID, string Filename, string Filepath, string FileTitle, string Relativepath, string changedFileName )
		{
			if( String.IsNullOrEmpty( changedFileName ) )
			{
				changedFileName = Filename;
			}

			var referenceDataObject = new ReferenceDataObject();
			referenceDataObject.GroupId = GroupId;


			if( guid == Guid.Empty )
				guid = Guid.NewGuid();


			// A GUID already assigned to this legacy key is reused, so repeated runs map the same
			// legacy object to the same destination GUID. Otherwise a fresh GUID is used.
			Guid alternateKeyGuid = this.FindNewGuid( SourceGroup, new GuidKey( id, guid ) );
			if( alternateKeyGuid == Guid.Empty )
				alternateKeyGuid = Guid.NewGuid();

			// Drafts get a second id from the counter as their key, and the LegacyObject keeps
			// both the legacy id and this new id. Other groups use the legacy id for both.
			if( SourceGroup.OldGuid == OldGroupsGuid.Drafts )
			{
				int draftId = this._maxOldId++;
				referenceDataObject.Key = new GuidKey( draftId, alternateKeyGuid );

				SourceGroup.importedObjects.Insert(
							new LegacyObject( guid, SourceGroup.OldGuid, id, SourceGroup.NewGuid, alternateKeyGuid, SourceImport.auto, draftId ) );
			}
			else
			{
				SourceGroup.importedObjects.Insert(
							new LegacyObject( guid, SourceGroup.OldGuid, id, SourceGroup.NewGuid, alternateKeyGuid, SourceImport.auto, id ) );

				referenceDataObject.Key = new GuidKey( id, alternateKeyGuid );
			}

			// The legacy mapping above is inserted before this check, so a GUID that is already
			// known is still recorded as mapped while no new object is returned.
			if( this.fileServers.previousFiles.ContainsKey( alternateKeyGuid ) )
				return null;

			referenceDataObject.ParentId = s_ParentID;

			// Draft parents are translated from the legacy parent id to the alternative id stored
			// when that parent was created. A parent that was not found keeps its legacy id.
			if( SourceGroup.OldGuid == OldGroupsGuid.Drafts )
			{
				if( s_ParentID != 0 )
				{
					LegacyObject source_ParentID = SourceGroup.importedObjects.FindSourceObject( s_ParentID );
					if( source_ParentID != null )
					{
						referenceDataObject.ParentId = source_ParentID.alternativeId;
					}
				}
			}

			referenceDataObject.ClassId = GetClassID( SourceGroup, this._classes, classguid, GroupId );


			Parameter parameter = new Parameter( this._parameterIDFileTitle, FileTitle );
			referenceDataObject.Parameters.Add( parameter );

			// Paths longer than 255 characters are cut to their first 255 characters.
			Parameter parameter1 = new Parameter( this._parameterIDFilePath, Filepath.Length > 255 ? Filepath.Substring( 0, 255 ) : Filepath );
			referenceDataObject.Parameters.Add( parameter1 );

			Parameter parameter2 = new Parameter( this._parameterIDFileName, changedFileName );
			referenceDataObject.Parameters.Add( parameter2 );

			// The server parameter always gets the default destination server. The legacy
			// StorageID is kept only in the previousFiles entry.
			Parameter parameter3 = new Parameter( this._parameterIDFileServerID, this.defaultFileServerID );
			referenceDataObject.Parameters.Add( parameter3 );

			if( !this.fileServers.previousFiles.ContainsKey( alternateKeyGuid ) )
			{
				if( string.IsNullOrEmpty( Relativepath ) )
				{
					// With a relative path the stored file name includes it. For example, "sub"
					// and "a.doc" give "sub\a.doc", so files in nested folders keep their
					// location.
					this.fileServers.previousFiles.Add( alternateKeyGuid, new PreviousVersionFileParams( alternateKeyGuid, StorageID, DocFileID, Filename, FileTitle, changedFileName ) );
				}
				else
				{
					this.fileServers.previousFiles.Add( alternateKeyGuid, new PreviousVersionFileParams( alternateKeyGuid, StorageID, DocFileID, Path.Combine( Relativepath, Filename ), FileTitle, changedFileName ) );
				}
			}

			return referenceDataObject;
		}

		/// <summary>
		/// Collects all objects for one master object through ImportItems, then saves those the
		/// context does not know yet in pages of WriteCollectionPageSize. It returns every
		/// collected object, saved or not. For example, with a page size of 100 and 250 new
		/// objects, the pages hold 100, 100 and 50, and the page number ends at 3.
		/// </summary>
		protected override List<ReferenceDataObject> ImportObject( LegacyGroup SourceGroup, GroupDocs11 ParPlaces, ReferenceDataObject dataObject,
				ReferenceGateway referenceGateway, ParameterGroupCollection groups, ReferenceClassesInfo inputClasses, DataLoadSettings loadSettings )
		{
			this._classes = inputClasses;

			if( _parameterIDFilePath == 0 )
			{
				// When PrepareQueries has not filled this id yet, it is looked up here as
				// GetParameterID returns it.
				_parameterIDFilePath = GetParameterID( groups, SourceGroup, SystemFileReferenceFields.Path );
			}

			var importedDataObjects = new Dictionary<int, ReferenceDataObject>();

			int masterFieldValue = 0;

			if( dataObject != null )
			{
				masterFieldValue = dataObject.Key.Id;
			}

			ImportItems( SourceGroup, masterFieldValue, ParPlaces, importedDataObjects, dataObject, referenceGateway, groups, loadSettings );

			ImportGateway importGateway = new ImportGateway( referenceGateway );
			importGateway.ObjectsProcess += ImportObjectsProcess;

			var savePortionList = new List<ReferenceDataObject>( WriteCollectionPageSize );

			// The progress caption is set before saving, and the total is the count of all
			// collected objects, including ones that are skipped as already known.
			this.subCaptionMessage = string.Format( Properties.Resources.CreateObjectsMessage, groups.GetMasterGroup().Caption ) + Properties.Resources.CountMessage;
			int counter = 0;
            _importPageNumber = 0;
			subTotalCount = importedDataObjects.Count();
            // A session is opened on the destination database only when none is open, so the paged
            // saves below run inside a session.
            if (((SelroLia.DOCs.Database.DatabaseEntityNameCreator)referenceGateway).Database.SessionCount == 0)
                ((SelroLia.DOCs.Database.DatabaseEntityNameCreator)referenceGateway).Database.BeginSession();

            foreach ( KeyValuePair<int, ReferenceDataObject> dataObjectPair in importedDataObjects )
			{
				// The counter only grows for objects whose GUID the context does not know yet. A
				// full page is written as soon as that count reaches the page size.
				if( this._context.FindNewObject( dataObjectPair.Value.Key.Guid ) == 0 )
				{
					counter++;
					savePortionList.Add( dataObjectPair.Value );
				}

				if( counter == WriteCollectionPageSize )
				{
					importGateway.ImportObjects( savePortionList, referenceGateway, this._context, null, this._classes ).Execute();

					counter = 0;
					_importPageNumber++;
					savePortionList.Clear();
				}
			}

			if( savePortionList.Count() > 0 )
			{
				importGateway.ImportObjects( savePortionList, referenceGateway, this._context, null, this._classes ).Execute();
				savePortionList.Clear();
                _importPageNumber++;
			}

			// The context is saved after the last page, so the mappings of this master object are
			// written after its objects.
			SaveContext();

			return importedDataObjects.Values.ToList();
		}

		/// <summary>
		/// Supplies the top-level query, which lists the direct children of the parent {0} with
		/// their paths prefixed by the master path {1}. It then passes that query to
		/// ImportFileObject with MasterFieldValue as both the parent and the replacement parent id.
		/// </summary>
		protected virtual void ImportItems( LegacyGroup SourceGroup, int MasterFieldValue, GroupDocs11 ParPlaces, Dictionary<int, ReferenceDataObject> importedDataObjects,
				ReferenceDataObject dataObject, ReferenceGateway referenceGateway, ParameterGroupCollection groups, DataLoadSettings loadSettings )
		{
			// hasChild counts each row's qualifying children, and only rows with a positive count
			// make ImportFileObject descend. refrencePK here is the DocID, while the nested query
			// returns DocFileID under that name.
			string select = @"DECLARE @ParentID int;
DECLARE @FilePath varchar(max);
SET @ParentID = {0};
SET @FilePath = '{1}'; 
SELECT a.DocID as refrencePK, 
	   a.objID as guidPK, 
	   ISNULL(a.ParentID, 0) pn_s_ParentID, 
	   0 pn_s_ClassID, 
	   @FilePath + ISNULL(CASE WHEN LEN(LTRIM(DF.filename)) = 0 
							   THEN LTRIM(RTRIM(Dm.DocName)) 
							   ELSE 
								CASE WHEN ISNULL(DF.FilePresent, 0) = 0 OR 
										  DF.Archived = 1 
								THEN LTRIM(RTRIM(Dm.DocName)) 
								ELSE DF.FileName 
								END 
						   END, '') FilePath, 
	   dm.DocName FileTitle, 
	   ISNULL(CASE WHEN ISNULL(DF.FileName, '') = '' 
			  THEN LTRIM(RTRIM(Dm.DocName)) 
			  ELSE ISNULL(DF.FileName,'') 
			  END, '') FileName, 
	   ISNULL(DF.FilePresent,0), 
	   ISNULL(DF.StorageID,0) StorageID, 
	   ISNULL(DF.DocFileID,0) DocFileID, 
	   ISNULL(DF.Archived,0) Archived,
	   '' FileExtension, 
	   CAST('011B761B-20F6-4E2B-946C-6127ABCC3CB8' as uniqueidentifier) classguidguid, 
	   'Папка', 
	   (SELECT COUNT(DocID) FROM archivestructbase 
		WHERE parentID = a.docid AND docid > 0 AND 
			  ObjectClass NOT IN (700,900,0) AND 
			  InUse = 0 AND deleted = 0) hasChild 
FROM archivestructbase a 
	JOIN DocMainParams Dm ON a.DocID = Dm.DocID 
	LEFT OUTER JOIN DocFiles DF on a.Docfileid = DF.DocFileID 
WHERE ISNULL(a.ParentID,0) = @ParentID AND a.docid > 0 AND 
	  a.ObjectClass NOT IN (700, 900, 0) AND 
	  InUse = 0 AND a.deleted = 0 AND ISNULL(Dm.DocName,'') NOT IN ('', 'некорректный объект')";

			// The filter is appended after the placeholders, so it is part of the text that
			// string.Format processes.
			if (_parentId > 0)
            {
                select += " AND a.DocID = " + _parentId.ToString();
            }


			ImportFileObject( select, SourceGroup, MasterFieldValue,
					ParPlaces, importedDataObjects, dataObject, referenceGateway, groups, MasterFieldValue, loadSettings );
		}

		/// <summary>
		/// Shortens a name so that directory plus name stay within 245 characters, then makes the
		/// lowercase path unique among all paths produced so far by appending 1, 2 and so on. For
		/// example, a second "a.txt" in the same folder becomes "a1.txt" and a third becomes
		/// "a2.txt". Empty input is returned unchanged and is not recorded.
		/// </summary>
		protected void CorrectFileName( string originalFileName, string originalFilePath, out string fileName, out string filePath )
		{
			if(string.IsNullOrEmpty(originalFileName) || string.IsNullOrEmpty(originalFilePath))
			{
				fileName = originalFileName;
				filePath = originalFilePath;
				return;
			}

			string localFileName = Path.GetFileNameWithoutExtension( originalFileName );
			string ext = Path.GetExtension( originalFileName );

			string localPath = originalFilePath;
			// When the path ends with the file name, only the directory part is kept, so the
			// length check counts the name once.
			if( originalFilePath.EndsWith( originalFileName ) )
			{
				localPath = originalFilePath.Remove( originalFilePath.Length - originalFileName.Length );
			}

			int pathLen = localPath.Length + localFileName.Length + ext.Length;

			if( pathLen > 245 )
			{
				// The name is cut by pathLen - 245 characters. For example, pathLen 260 and a
				// 30-character name leave a 15-character name, and the total becomes 245.
				if( localFileName.Length > pathLen - 245 )
				{
					localFileName = localFileName.Remove( localFileName.Length - ( pathLen - 245 ) );
				}
				else
				{
					// When the name is too short to absorb the excess and the directory is longer
					// than the excess, only one trailing character is removed from the directory.
					if( localPath.Length > pathLen - 245 )
					{
						localPath = localPath.Remove( localPath.Length - 1 );
					}
					else
					{
						// Otherwise name and directory each lose one character per step until the
						// total fits or either part is down to one character.
						while( localFileName.Length > 1 && localPath.Length > 1 && pathLen > 245 )
						{
							localFileName = localFileName.Remove( localFileName.Length - 1 );
							localPath = localPath.Remove( localPath.Length - 1 );

							pathLen -= 2;
						}
					}
				}
			}

			fileName = localFileName + ext;
			int counter = 0;
			// The comparison uses lowercase paths, so names that differ only in case count as
			// duplicates. The set lives as long as this action, so uniqueness spans every row and
			// folder imported by it.
			while( this._relativePathName.Contains( ( filePath = Path.Combine( localPath, fileName ) ).ToLower() ) )
			{
				fileName = localFileName + ( ++counter ) + ext;
			}

			this._relativePathName.Add( filePath.ToLower() );
		}

		/// <summary>
		/// Runs a legacy query and turns each row into a file object. It reuses objects already
		/// seen in this run or already present in the destination. It recurses into rows with
		/// children and then expands complex or archived files. The query may be the given text or
		/// the descriptor's SelectQuery, and nested calls pass an empty string to get the latter.
		/// </summary>
		private void ImportFileObject( string externalQuery, LegacyGroup sourceLegacyGroup, int masterFieldValue, GroupDocs11 parPlaces, 
				Dictionary<int, ReferenceDataObject> importedDataObjects, ReferenceDataObject dataObject, ReferenceGateway referenceGateway,
				ParameterGroupCollection groups, int alterParentID, DataLoadSettings loadSettings )
		{
			int guidkey = 0;

			if( sourceLegacyGroup.importedObjects == null )
			{
                sourceLegacyGroup.importedObjects = new LegacyObjects(((SelroLia.DOCs.Database.DatabaseEntityNameCreator)referenceGateway).Database, sourceLegacyGroup.OldGuid, sourceLegacyGroup.NewGuid );
			}


			// Without a parent object a placeholder is created with the negated group id. With a
			// parent, its id and its path become the parent key and master path for the query, so
			// nested rows get paths under their parent.
			if( dataObject == null )
			{
				dataObject = new ReferenceDataObject();
				dataObject.GroupId = -groups.Find( sourceLegacyGroup.NewGuid ).Key.Id;
			}
			else
			{
				guidkey = dataObject.Key.Id;

				Parameter parameter = dataObject.Parameters.Find( Parameter =>
				{
					return Parameter.ParameterId == _parameterIDFilePath;
				} );

				if( parameter != null && !string.IsNullOrEmpty( parameter.Value.ToString() ) )
				{
					this._masterPath = parameter.Value.ToString() + "\\";
				}
			}

			this._parameterGroup = groups.Find( sourceLegacyGroup.NewGuid );

			if( this._parameterGroup == null )
				return;

			int groupId = this._parameterGroup.Key.Id;

			// The legacy rows are read through a separate gateway built from the source server,
			// database and credentials, with its own session.
			using( var q = DatabaseGateway.CreateSqlGateway( this._sourceDatabase.ServerName, this._sourceDatabase.DatabaseName, this._sourceDatabase.UserName, this._sourceDatabase.Password ) )
			{
                using( var session = new DatabaseSession( q ) )
                {
                    string query = "";
                    // Single quotes are doubled because the master path is placed inside a SQL
                    // string literal. For example, "O'Brien\" becomes "O''Brien\".
                    string masterPathLiteral = this._masterPath.Replace( "'", "''" );

                    if( string.IsNullOrEmpty( externalQuery ) )
                    {
                        query = parPlaces.hasQueryParameter == 1 ? string.Format( parPlaces.SelectQuery,
                            masterFieldValue, masterPathLiteral ) : parPlaces.SelectQuery;
                    }
                    else
                    {
                        query = parPlaces.hasQueryParameter == 1 ? string.Format( externalQuery,
                            masterFieldValue, masterPathLiteral ) : externalQuery;
                    }

                    using( var reader = session.Database.ExecuteReader( query ) )
                    {
                        int ordGuidPK = reader.GetOrdinal( "guidPK" );
                        int ordRefrencePK = reader.GetOrdinal( "refrencePK" );
                        int ordDocFileID = reader.GetOrdinal( "DocFileID" );



                        while( reader.Read() )
                        {
                            Guid guid = ordGuidPK < 0 ? Guid.Empty : reader.GetGuid( ordGuidPK );
                            int id = ordRefrencePK < 0 ? 0 : reader.GetInt32( ordRefrencePK );
                            int DocFileID = ordDocFileID < 0 ? 0 : reader.GetInt32( ordDocFileID );

                            // The DocFileID is the object key, so legacy documents that share one
                            // file map to one object. Rows without a file take the next counter
                            // value.
                            int s_ObjectID = DocFileID;
                            if( s_ObjectID == 0 )
                            {
                                s_ObjectID = this._maxOldId++;
                            }

                            ReferenceDataObject existingDataObject;
                            if( importedDataObjects.TryGetValue( s_ObjectID, out existingDataObject ) )
                            {
                                // A repeated DocFileID only adds a legacy mapping to the object
                                // created earlier, and drafts skip even that.
                                if( sourceLegacyGroup.OldGuid != OldGroupsGuid.Drafts )
                                {
                                    sourceLegacyGroup.importedObjects.Insert( new LegacyObject( guid, sourceLegacyGroup.OldGuid, s_ObjectID, sourceLegacyGroup.NewGuid, existingDataObject.Key.Guid,
                                        SourceImport.auto, s_ObjectID ) );
                                }
                            }
                            else
                            {
                                Guid alternateKeyGuid = this.FindNewGuid( sourceLegacyGroup, new GuidKey( s_ObjectID, guid ) );

                                // A GUID already mapped for this legacy key is searched in the
                                // destination. If that object exists, it is registered in the
                                // context once and no new object is created for the row.
                                if( alternateKeyGuid != Guid.Empty )
                                {
                                    existingDataObject = FindDestinationObject( referenceGateway, loadSettings, alternateKeyGuid );
                                }

                                if( existingDataObject != null )
                                {
                                    if( this._context.FindNewObject( existingDataObject.Key.Id, -this._parameterGroup.Key.Id, ImportedObjectType.Object ) == 0 )
                                    {
                                        this._context.RegisterCompleteImportedObject( new GuidKey( s_ObjectID, alternateKeyGuid ), -this._parameterGroup.Key.Id, existingDataObject.Key.Id, ImportedObjectType.Object );
                                    }
                                }
                                else
                                {
                                    int pn_s_ParentID = 0;
                                    int pn_s_ClassID = 0;
                                    int storageID = 0;
                                    int HasChild = 0;
                                    string filepath = "";
                                    string filetitle = "";
                                    string filename = "";
                                    Guid classguidguid = Guid.Empty;
                                    int IsArchived = 0;

                                    for( int i = 0; i < reader.FieldCount; i++ )
                                    {
                                        // Columns are matched by lowercase name, and NULL columns
                                        // leave the defaults above.
                                        if( !reader.IsDBNull( i ) )
                                        {
                                            string fieldName = reader.GetName( i ).ToLower();
                                            switch( fieldName )
                                            {
                                                case "pn_s_parentid":
                                                    pn_s_ParentID = reader.GetInt32( i );
                                                    break;
                                                case "pn_s_classid":
                                                    pn_s_ClassID = reader.GetInt32( i );
                                                    break;
                                                case "filepath":
                                                    filepath = ReplaceInvalidSymbolsInPath( reader.GetString( i ) );
                                                    break;
                                                case "filename":
                                                    filename = ReplaceInvalidSymbolsInFile( reader.GetString( i ) );
                                                    break;
                                                case "filetitle":
                                                    filetitle = reader.GetString( i );
                                                    break;
                                                case "storageid":
                                                    storageID = reader.GetInt32( i );
                                                    break;
                                                case "haschild":
                                                    HasChild = reader.GetInt32( i );
                                                    break;
                                                case "classguidguid":
                                                    classguidguid = reader.GetGuid( i );
                                                    break;
                                                case "archived":
                                                    IsArchived = reader.GetInt32( i );
                                                    break;
                                                default:
                                                    {
                                                        int parRRef;
                                                        // A column named "p_<n>" replaces the file name when
                                                        // n is the file-name parameter id without its minus
                                                        // sign. For example, "p_37" is used when
                                                        // _parameterIDFileName is -37.
                                                        if( fieldName.StartsWith( "p_" ) && int.TryParse( fieldName.Remove( 0, 2 ), out parRRef ) &&
                                                            !reader.IsDBNull( i ) && this._parameterIDFileName == -parRRef )
                                                        {
                                                            filename = reader.GetString( i );
                                                        }
                                                        break;
                                                    }

                                            }
                                        }
                                    }

                                    string changedFileName = filename;
                                    string filePath = filepath;
                                    CorrectFileName( filename, filepath, out changedFileName, out filePath );

                                    ReferenceDataObject newDataObject = null;

                                    // A non-zero replacement parent id overrides the row's parent.
                                    // The top-level call passes the master object's id, and nested
                                    // calls pass the parent row's object key.
                                    if( alterParentID != 0 )
                                    {
                                        pn_s_ParentID = alterParentID;
                                    }

                                    // A negative parent key is used as the parent only when the
                                    // row and the replacement left it at 0.
                                    if( guidkey < 0 && pn_s_ParentID == 0 )
                                    {
                                        pn_s_ParentID = guidkey;
                                    }

                                    newDataObject = CreateFile( sourceLegacyGroup, -groupId, s_ObjectID, guid, classguidguid,
                                        pn_s_ParentID, s_ObjectID, storageID, filename, filePath, filetitle, "", changedFileName );
                                    if( newDataObject != null )
                                    {
                                        existingDataObject = FindExistingByPath( newDataObject, referenceGateway );
                                        if( existingDataObject != null )
                                        {
                                            if( this._context.FindNewObject( existingDataObject.Key.Id, -this._parameterGroup.Key.Id, ImportedObjectType.Object ) == 0 )
                                            {
                                                this._context.RegisterCompleteImportedObject( new GuidKey( s_ObjectID, existingDataObject.Key.Guid ), -this._parameterGroup.Key.Id, existingDataObject.Key.Id, ImportedObjectType.Object );
                                            }
                                            // A path match in the destination only adds a mapping,
                                            // and the row's children and any complex or archived
                                            // expansion are skipped as well.
                                            continue;
                                        }
                                        else
                                        {
                                            if( newDataObject.ClassId != -1 )
                                            {
                                                importedDataObjects.Add( s_ObjectID, newDataObject );
                                            }

                                            this.RaiseMessage( 0, 0 );
                                        }
                                    }

                                    // The nested query returns hasChild as 0, so only top-level
                                    // rows make this recursive call. The call passes the row's
                                    // legacy id as the new parent value, and the new object, which
                                    // may be null, as the parent object.
                                    if( HasChild > 0 )
                                    {
                                        foreach( GroupDocs11 linkedParPlaces in parPlaces.LinkedParPlacesInfo )
                                        {
                                            ImportFileObject(string.Empty, linkedParPlaces.ObjID, id, linkedParPlaces, importedDataObjects, newDataObject, referenceGateway, groups, s_ObjectID, loadSettings );
                                        }
                                    }
                                    if( newDataObject != null )
                                    {
                                        // A positive Archived value is passed as the archiver id;
                                        // all other objects are checked for a "_tfd" folder of
                                        // extra files.
                                        if( IsArchived > 0 )
                                        {
                                            ImportArchivedFile( sourceLegacyGroup, newDataObject, importedDataObjects, IsArchived, changedFileName, referenceGateway );
                                        }
                                        else
                                        {
                                            ImportComplexFile( sourceLegacyGroup, newDataObject, importedDataObjects, changedFileName, referenceGateway );
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
			}
		}
		/// <summary>
		/// Removes every character that Path.GetInvalidFileNameChars lists. For example, "a:b?.doc"
		/// becomes "ab.doc" on Windows.
		/// </summary>
		protected string ReplaceInvalidSymbolsInFile( string fileName )
		{
            foreach (var invalidFileName in Path.GetInvalidFileNameChars())
            {
                fileName = fileName.Replace(invalidFileName.ToString(), "");
            }
			return fileName;
		}
		/// <summary>
		/// Path.GetInvalidPathChars does not list directory separators, so they survive and the
		/// folder structure of the path is kept.
		/// </summary>
		protected string ReplaceInvalidSymbolsInPath( string filePath )
		{
            foreach (var invalidFilePath in Path.GetInvalidPathChars())
            {
                filePath = filePath.Replace(invalidFilePath.ToString(), "");
            }
			return filePath;
		}

		/// <summary>
		/// The destination is searched only when the path parameter id is known, because the
		/// created object's path is read through that id.
		/// </summary>
		protected ReferenceDataObject FindExistingByPath( ReferenceDataObject createddataObject, ReferenceGateway referenceGateway )
		{
			ReferenceDataObject result = null;

			if( this._parameterIDFilePath != 0 )
			{
				result = FindFilePath( createddataObject, referenceGateway );
			}

			return result;
		}

		protected ReferenceDataObject FindFilePath( ReferenceDataObject createddataObject, ReferenceGateway referenceGateway )
		{
			// The created object is expected to carry a path parameter under the current id, which
			// CreateFile always adds.
			return FindFilePath( createddataObject.Parameters.Find( p => p.ParameterId == this._parameterIDFilePath ).Value.ToString(), referenceGateway );
		}

		protected ReferenceDataObject FindFilePath( string relativePath, ReferenceGateway referenceGateway )
		{
			// When searching for existing objects is turned off, every path counts as new and no
			// query is run.
			if( !this.SearchExistingObjects )
			{
				return null;
			}

			var parameter = referenceGateway.Group.Parameters.Find( SystemFileReferenceFields.Path );
			var loadSettings = GetDefaultLoadSettings( referenceGateway.Group );

			// A single equality term on the group's system Path parameter. The first match is
			// returned when several objects share the path.
			loadSettings.SearchTerms = new TermGroup( TermGroupItemType.Default )
			{
				Items = new List<TermGroupItem>
				{
					new SearchTerm
					{
						First = new SearchField
						{
							PathToParameter = new List<int> { referenceGateway.Group.Key.Id },
							ParameterId = parameter.Key.Id
						},
						Operation = OperationType.Equal,
						Second = ValueOperand.Create( relativePath )
					}
				}
			};

			var objects = referenceGateway.GetReferenceData( loadSettings, 0, 0, false );
			if( objects != null && objects.Count() > 0 )
			{
				return objects[0];
			}

			return null;
		}

		/// <summary>
		/// Keeps the destination session for the count queries and class imports. Before the base
		/// import starts, it registers the three system file parameters in the context under their
		/// negated ids, skipping any the context already knows. It then resets progress and calls
		/// RunByObject.
		/// </summary>
		protected override void Run( DatabaseSession session )
		{
			this._destinationDatabaseSession = session;

			var parametersGateway = new ParametersGateway( this._destinationDatabaseSession.Database, this.DefaultSession );

			var fileServerPath = parametersGateway.GetNotCachedParameter( SystemFileReferenceFields.Path );
			var fileServerFileServerId = parametersGateway.GetNotCachedParameter( SystemFileReferenceFields.FileServerId );
			var fileServerName = parametersGateway.GetNotCachedParameter( SystemFileReferenceFields.Name );

			if( this._context.FindOldObject( fileServerPath.Key.Guid ) == 0 )
			{
				this._context.RegisterExistingImportedObject( new GuidKey( -fileServerPath.Key.Id, fileServerPath.Key.Guid ), ImportedObjectType.Parameter );
			}
			if( this._context.FindOldObject( fileServerFileServerId.Key.Guid ) == 0 )
			{
				this._context.RegisterExistingImportedObject( new GuidKey( -fileServerFileServerId.Key.Id, fileServerFileServerId.Key.Guid ), ImportedObjectType.Parameter );
			}
			if( this._context.FindOldObject( fileServerName.Key.Guid ) == 0 )
			{
				this._context.RegisterExistingImportedObject( new GuidKey( -fileServerName.Key.Id, fileServerName.Key.Guid ), ImportedObjectType.Parameter );
			}


			this.subTotalCount = 0;
			this.subCaptionMessage = string.Format( Properties.Resources.CreateObjectsMessage, "Файлы" ) + Properties.Resources.CountMessage;

			RunByObject( session );
		}

		/// <summary>
		/// Converts the gateway's counter within a page into overall progress. For example, page
		/// number 2, a page size of 100 and a counter of 30 report 230 out of subTotalCount.
		/// </summary>
		public override void ImportObjectsProcess( int TotalCount, int Counter )
		{
			this.RaiseMessage( this.subTotalCount, this._importPageNumber * WriteCollectionPageSize + Counter );
		}
        protected string _masterPath = "";

        /// <summary>
        /// Lowercase paths already handed out by CorrectFileName; the set only grows while the
        /// action lives.
        /// </summary>
        private HashSet<string> _relativePathName = new HashSet<string>();
        /// <summary>
        /// Shared id counter. Every new object, folder, file and draft key takes its next value, so
        /// ids never repeat within one action.
        /// </summary>
        public int _maxOldId;

        protected bool _objectAccess;

        protected ParameterGroup _parameterGroup;

        /// <summary>
        /// Destination parameter ids used when building objects and searching paths. They are
        /// negated when PrepareQueries fills them, and 0 means not looked up yet.
        /// </summary>
        protected int _parameterIDFilePath;
        protected int _parameterIDFileServerID;
        protected int _parameterIDFileName;

        protected int _parameterIDFileTitle;

        /// <summary>
        /// Key of the first server record found during provider setup, written into every created
        /// object, and 0 when no server group exists.
        /// </summary>
        protected int defaultFileServerID;

        private bool _extractArchives;

        protected PreviousVersionFileServers fileServers;
        protected PreviousVersionArchivators archivators;

        private DatabaseSession _destinationDatabaseSession;
        /// <summary>
        /// Class set used to choose and create file classes. GetClassByExtension replaces it when
        /// it adds a class.
        /// </summary>
        protected ReferenceClassesInfo _classes;


        /// <summary>
        /// Recursive query for nested levels. The tree starts at the children of {0} and their
        /// fragments, then descends through children and fragments again. idPath collects bracketed
        /// ids, so CHARINDEX stops a node from being added twice on one branch. The final select
        /// keeps only documents with a non-empty file name, takes the class GUID from DocTypes or a
        /// fresh NEWID, and orders rows by depth.
        /// </summary>
        private string SelectQuery
        {
            get
            {
                return @"DECLARE @ParentID int; 
DECLARE @FilePath varchar(max); 
SET @ParentID = {0}; 
SET @FilePath = '{1}'; 
WITH treea (docID, parentid, level, fullPath, idPath) AS 
( 
	SELECT a.docID, a.parentID, 0, 
		   @FilePath + ISNULL(LTRIM(RTRIM(dm.docname)),''), 
		   '[' + CAST(a.docID AS nvarchar(MAX)) + ']' 
	FROM archivestruct a 
		JOIN DocMainParams dm on a.DocID = dm.DocID 
	WHERE ISNULL(ParentID, 0) = @ParentID AND a.docid > 0 AND 
	      a.ObjectClass NOT IN (700,900,0) AND InUse = 0 AND deleted = 0 
UNION ALL 
	SELECT df.docID, a.parentID, 0, 
		   @FilePath + '\' + ISNULL(dm.docname ,''), 
		   '[' + CAST(df.docID AS nvarchar(MAX)) + ']'
	FROM archivestruct a 
		JOIN DocFragments df on a.DocFileID = df.DocIDBase 
		JOIN DocMainParams dm on df.DocID = dm.DocID 
		JOIN archivestruct af on df.DocID = af.DocID 
	WHERE ISNULL(a.ParentID,0) = @ParentID AND a.docid > 0 AND af.docid > 0 AND 
		  af.ObjectClass NOT IN (700,900,0) AND af.InUse = 0 AND af.deleted = 0 
UNION ALL 
	SELECT a.docID, a.parentID, ta.level + 1, 
		   ta.fullPath + '\' + ISNULL(dm.docname,''),
		   ta.idPath + '\[' + CAST(a.docID AS nvarchar(MAX)) + ']'
	FROM archivestruct a 
		JOIN treea ta on a.ParentID = ta.docID AND CHARINDEX('[' + CAST(a.docID AS nvarchar(MAX)) + ']', ta.idPath) = 0
		JOIN DocMainParams dm on a.DocID = dm.DocID 
	WHERE a.docid > 0 AND a.ObjectClass NOT IN (700,900,0) AND InUse = 0 AND a.deleted = 0 
UNION ALL 
	SELECT df.docID, a.parentID, ta.level + 1, 
		   ta.fullPath + '\' + ISNULL(dm.docname ,''),
		   ta.idPath + '\[' + CAST(df.docID AS nvarchar(MAX)) + ']'
	FROM archivestruct a 
		JOIN treea ta on a.ParentID = ta.docID 
		JOIN DocFragments df on a.DocFileID = df.DocIDBase AND CHARINDEX('[' + CAST(df.docID AS nvarchar(MAX)) + ']', ta.idPath) = 0
		JOIN DocMainParams dm on df.DocID = dm.DocID 
		JOIN archivestruct af on df.DocID = af.DocID 
	WHERE a.docid > 0 AND af.docid > 0 AND af.ObjectClass NOT IN (700,900,0) AND af.InUse = 0 AND af.deleted = 0 
) 
SELECT DISTINCT 
	a.DocFileID as refrencePK, 
	treea.level, 
	fullPath, 
	a.objID as guidPK, 
	ISNULL(@ParentID,0) pn_s_ParentID, 
	ISNULL(DF.DocType,0) pn_s_ClassID, 
	@FilePath + ISNULL( 
		CASE WHEN LEN(LTRIM(DF.filename)) = 0 THEN LTRIM(RTRIM(Dm.DocName)) 
		ELSE 
			CASE WHEN ISNULL(DF.FilePresent,0) = 0 or DF.Archived = 1 THEN LTRIM(RTRIM(Dm.DocName)) 
			ELSE LTRIM(RTRIM(DF.FileName)) 
			END 
		END, '') FilePath, 
	ISNULL(dm.DocName,'') FileTitle, 
	LTRIM(RTRIM(ISNULL(DF.FileName,''))) FileName, 
	ISNULL(DF.FilePresent,0), 
	ISNULL(DF.StorageID,0) StorageID, 
	ISNULL(DF.DocFileID,0) DocFileID, 
	ISNULL(DF.Archived,0) Archived, 
	ISNULL(DT.FileExtension,'') FileExtension, 
	ISNULL(DT.rowguid, NEWID()) classguidguid, 
	DT.TypeName, 
	0 hasChild
FROM archivestruct a 
	JOIN treea ON a.DocID = treea.DocID 
	JOIN DocMainParams Dm ON a.DocID = Dm.DocID 
	JOIN DocFiles DF ON a.Docfileid = DF.DocFileID 
	LEFT OUTER JOIN DocTypes DT ON DF.DocType = DT.TypeID 
WHERE a.docid > 0 AND a.ObjectClass NOT IN (700,900,0) AND InUse = 0 AND a.deleted = 0 AND ISNULL(DF.FileName,'') <> '' 
ORDER BY treea.level";
            }
        }
	}
}
