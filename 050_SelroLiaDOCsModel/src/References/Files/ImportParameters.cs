/*
 * Carries the options and hooks for a file import: the destination folder, the flags, the list of
 * imported objects, and the caller's callbacks. Recursive import, class creation and updating
 * existing files default to on, and auto check-in defaults to off. Import code asks the caller for
 * decisions through the internal Raise methods. RaiseImportFile and RaiseFileExists consult the
 * obsolete delegate first, then raise the event, and report whether to continue; RaiseError
 * instead reports whether to cancel. The event-args types carry the file path and the starting
 * values that handlers may change. LegacySlaveFileInfo wraps the server's records of legacy slave
 * files for a master file.
 */
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.Common.Extensions;
using System.IO;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Model.References.Files
{
	public delegate bool ImportFileCallback( String path );

	public class ImportParameters : ICloneable
	{
		public ImportParameters()
		{
			Recursive = true;
			CreateClasses = true;
			UpdateExistingFiles = true;
		}

		public FolderObject DestinationFolder { get; set; }
		public Boolean Recursive { get; set; }
		public Boolean CreateClasses { get; set; }
		public Boolean AutoCheckIn { get; set; }
		public Boolean UpdateExistingFiles { get; set; }
		
		public List<FileReferenceObject> ImportedObjects { get; set; }
		
		/// <summary>
		/// Filters ImportedObjects down to FileObject instances and builds a new list on each read.
		/// It returns null when ImportedObjects is null.
		/// </summary>
		public List<FileObject> ImportedFiles
		{
			get 
			{
				return ImportedObjects?.Where( obj => obj is FileObject ).Cast<FileObject>().ToList();
			}
		}

		[Obsolete( "Use ImportFile event" )]
		public ImportFileCallback ImportFileCallback { get; set; }
		[Obsolete( "Use FileExists event" )]
		public ImportFileCallback FileExistsCallback { get; set; }

		public event EventHandler<ImportFileEventArgs> ImportFile;
		public event EventHandler<FileExistsEventArgs> FileExists;
		public event EventHandler<ImportFileErrorEventArgs> Error;

		public Func<FileReferenceObject, Boolean> RequiredParametersExceptionCallback { get; set; }

		/// <summary>
		/// A shallow copy. The clone shares the same folder object, the same ImportedObjects list
		/// instance, and the current delegate and event invocation lists.
		/// </summary>
		public object Clone()
		{
			return new ImportParameters()
			{
				DestinationFolder	= DestinationFolder,
				Recursive			= Recursive,
				CreateClasses		= CreateClasses,
				AutoCheckIn			= AutoCheckIn,
				UpdateExistingFiles	= UpdateExistingFiles,
				ImportedObjects		= ImportedObjects,
				ImportFileCallback	= ImportFileCallback,
				FileExistsCallback	= FileExistsCallback,
				ImportFile			= ImportFile,
				FileExists			= FileExists,
				RequiredParametersExceptionCallback = RequiredParametersExceptionCallback,
				Error				= Error,
			};
		}

		/// <summary>
		/// Returning true means the import continues. An obsolete callback that returns false stops
		/// everything at once, without raising the event. With no handlers the result is import =
		/// true, fileName = null, and a return value of true.
		/// </summary>
		internal bool RaiseImportFile( string path, out bool import, out string fileName )
		{
			fileName = null;

			if( ImportFileCallback != null && !ImportFileCallback( path ) )
			{
				import = false;
				return false;
			}

			var eventArgs = new ImportFileEventArgs( path );

			ImportFile?.Invoke( this, eventArgs );

			import   = eventArgs.Import;
			fileName = eventArgs.FileName;

			return !eventArgs.Cancel;
		}

		/// <summary>
		/// hasHandlers reports whether either hook is attached. Overwrite starts from
		/// UpdateExistingFiles, replacing the args constructor's true. For example, with
		/// UpdateExistingFiles false and no handlers, the result is overwrite = false, newFileName
		/// = fileName, and a return value of true.
		/// </summary>
		internal bool RaiseFileExists( string path, string fileName, string folderName, out bool overwrite, out string newFileName, out bool hasHandlers )
		{
			hasHandlers = FileExistsCallback != null || FileExists != null;

			if( FileExistsCallback != null && !FileExistsCallback( path ) )
			{
				overwrite    = false;
				newFileName  = null;
				return false;
			}

			var eventArgs = new FileExistsEventArgs( path )
			{
				Overwrite   = UpdateExistingFiles,
				NewFileName = fileName,
				FolderName  = folderName,
			};

			FileExists?.Invoke( this, eventArgs );

			overwrite   = eventArgs.Overwrite;
			newFileName = eventArgs.NewFileName;

			return !eventArgs.Cancel;
		}

		/// <summary>
		/// Unlike the other Raise methods, true here means cancel. With no handler the method
		/// returns false. The args start with Cancel = true, so a handler that leaves it unchanged
		/// stops the import. Reading Error into a local keeps the null check and the call
		/// consistent.
		/// </summary>
		internal bool RaiseError( string path, Exception error )
		{
			var handler = Error;

			if( handler == null )
				return false;

			var eventArgs = new ImportFileErrorEventArgs( path, error );

			handler( this, eventArgs );

			return eventArgs.Cancel;
		}
	}

	/// <summary>
	/// Cancel comes from CancelEventArgs and starts as false unless a subclass sets it.
	/// </summary>
	public abstract class FilePathEventArgs : CancelEventArgs
	{
		private string _filePath;

		public FilePathEventArgs( string filePath )
		{
			_filePath = filePath;
		}

		public string FilePath { get { return _filePath; } }
	}

	public class ImportFileEventArgs : FilePathEventArgs
	{
		public ImportFileEventArgs( string filePath ) : base( filePath )
		{
			Import = true;
		}

		public bool Import { get; set; }

		public string FileName { get; set; }
	}

	public class FileExistsEventArgs : FilePathEventArgs
	{
		public FileExistsEventArgs( string filePath ) : base( filePath )
		{
			Overwrite = true;
		}

		public bool Overwrite { get; set; }

		public string FolderName { get; set; }

		public string NewFileName { get; set; }
	}

	public class ImportFileErrorEventArgs : FilePathEventArgs
	{
		private Exception _error;

		public ImportFileErrorEventArgs( string filePath, Exception error ) : base( filePath )
		{
			Cancel = true;
			_error = error;
		}

		public Exception Error { get { return _error; } }
	}
	/// <summary>
	/// Copies the GUID, the path and the first four Ids of a server record. The source must hold at
	/// least four Ids, or the constructor throws.
	/// </summary>
	public class LegacySlaveFileInfo
	{
		private Guid _guid;
		private string _path;
		private Int32 _id1;
		private Int32 _id2;
		private Int32 _id3;
		private Int32 _id4;

		internal LegacySlaveFileInfo( SelroLia.DOCs.Data.LegacySlaveFileInfo source )
		{
			_guid = source.SlaveFileGuid;
			_path = source.SlaveFilePath;
			_id1  = source.Ids[0];
			_id2  = source.Ids[1];
			_id3  = source.Ids[2];
			_id4  = source.Ids[3];
		}

		public Guid Guid { get { return _guid; } }
		public string Path { get { return _path; } }
		public Int32 Id1 { get { return _id1; } }
		public Int32 Id2 { get { return _id2; } }
		public Int32 Id3 { get { return _id3; } }
		public Int32 Id4 { get { return _id4; } }

		/// <summary>
		/// Uses the shared ServerGateway.Connection instead of an explicit connection.
		/// </summary>
		[Obsolete]
		public static List<LegacySlaveFileInfo> GetSlaveFiles( Guid masterFileGuid )
		{
			return GetSlaveFiles( ServerGateway.Connection, masterFileGuid );
		}

		/// <summary>
		/// Makes one server query per master GUID, passing null as the second argument, and wraps
		/// each returned record.
		/// </summary>
		public static List<LegacySlaveFileInfo> GetSlaveFiles( ServerConnection connection, Guid masterFileGuid )
		{
			return connection.Server.GetLegacySlaveFileInfo( masterFileGuid, null ).Select( source => new LegacySlaveFileInfo( source ) ).ToList();
		}
	}
}
