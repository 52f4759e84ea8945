/*
 * Files reference. It turns each class into a folder, file container, GRB file or plain file
 * object, and keeps one file server connection per storage. It finds objects by working-folder or
 * reference path, creates missing folders along a path, and imports files and folder trees from
 * disk. Import walks the given paths, and callbacks on the import parameters decide whether each
 * path is imported, renamed or overwritten, or whether the import stops. Everything imported can
 * then be checked in at once. Lookups use one normalized path form: backslash separators, with no
 * leading or trailing separator.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.FileServers;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Files
{
	using Messages = SelroLia.DOCs.Resources.Strings.Messages;

	/// <summary>
	/// Справочник файлов.
	/// </summary>
	public class FileReference : SpecialReference<FileReferenceObject>
	{
		/// <summary>
		/// Connections to the file servers of this reference's files, one per file storage.
		/// </summary>
		private readonly ConcurrentDictionary<int, FileServerConnection> _fileServers = new ConcurrentDictionary<int, FileServerConnection>();

		public class Factory : SpecialReferenceFactory<FileReference, FileTypes>
		{
			internal Factory()
			{
			}

			public override FileReference CreateReference( ParameterGroup masterGroup )
			{
				return new FileReference( masterGroup );
			}

			public override FileTypes CreateClassTree( ParameterGroup masterGroup )
			{
				return new FileTypes( masterGroup );
			}
		}

		public FileReference( ServerConnection connection ) : base( connection, Structure.SpecialReference.Files )
		{
		}

		private FileReference( ParameterGroup masterGroup ) : base( masterGroup )
		{
		}

		public new FileTypes Classes => (FileTypes)base.Classes;

		/// <summary>
		/// Справочник файловых хранилищ.
		/// </summary>
		public FileServerReference FileServers => Connection.References.FileServers;

		/// <summary>
		/// Order matters: folder is tested before container and GRB file, and any other file type
		/// falls back to a plain FileObject. A class object outside the file tree gives null.
		/// </summary>
		protected override FileReferenceObject CreateReferenceObjectForClass( ClassObject classObject )
		{
			if( classObject is not FileType fileType )
				return null;

			if( fileType.IsFolder )
				return new FolderObject( this );

			if( fileType.IsFileContainer )
				return new FileContainerObject( this );

			if( fileType.IsGRBFile )
				return new GrbFileObject( this );

			return new FileObject( this );
		}

		#region File servers

		/// <summary>
		/// Gives the path of the file object that owns the server parameter, or null when the
		/// parameter is not on a file object; the path is only used in the not-found message.
		/// </summary>
		private static string GetPath( FileServerParameter server ) =>
			( ( server.Owner as ReferenceObjectParameters )?.Object as FileReferenceObject )?.Path.Value;

		internal FileServerConnection GetFileServer( FileServerParameter server )
		{
			return GetFileServer( server.Value, GetPath( server ) );
		}

		internal ValueTask<FileServerConnection> GetFileServerAsync( FileServerParameter server, CancellationToken token )
		{
			return GetFileServerAsync( server.Value, GetPath( server ), token );
		}

		/// <summary>
		/// Returns the connection to the file server that holds a file, made once per file storage.
		/// </summary>
		internal FileServerConnection GetFileServer( FileServerObject fileServer, string path )
		{
			if( fileServer == null )
				throw new InvalidOperationException( string.Format( Messages.FileServerNotFoundForFile, path ) );

			// GetOrAdd is keyed by storage id, so the first call for a storage builds the callback
			// and connection and later calls reuse them. Under a race the factory may run more
			// than once, but only one connection is stored.
			return _fileServers.GetOrAdd( fileServer.Id, _ =>
				new FileServerConnection( FileServerCallback.Create( fileServer.ServerAddress, fileServer.Reference, this ), Connection ) );
		}

		internal async ValueTask<FileServerConnection> GetFileServerAsync( FileServerObject fileServer, string path, CancellationToken token )
		{
			if( fileServer == null )
				throw new InvalidOperationException( string.Format( Messages.FileServerNotFoundForFile, path ) );

			// The cache is checked first. On a miss the callback is awaited outside the dictionary
			// and then stored by GetOrAdd, so an entry added meanwhile by another caller wins and
			// the new connection is dropped.
			if( !_fileServers.TryGetValue( fileServer.Id, out var result ) )
			{
				var callback = await FileServerCallback.CreateAsync( fileServer.ServerAddress, fileServer.Reference, this, token ).ConfigureAwait( false );
				result = _fileServers.GetOrAdd( fileServer.Id, new FileServerConnection( callback, Connection ) );
			}

			return result;
		}

		#endregion

		#region Find by path

		/// <summary>
		/// Находит объект по пути к файлу в рабочей папке или по его пути в справочнике.
		/// </summary>
		/// <returns>Объект или null, если путь не ведёт в рабочую папку или объект не найден.</returns>
		public FileReferenceObject FindByPath( string path )
		{
			// A null or empty path gives null.
			if( String.IsNullOrEmpty( path ) )
				return null;

			if( System.IO.Path.IsPathRooted( path ) )
			{
				// A rooted path must start with the working folder, compared case-insensitively.
				// Example: working folder C:\Work\ and path C:\Work\Docs\a.txt leave \Docs\a.txt,
				// which normalization turns into Docs\a.txt.
				string workingFolder = Connection.WorkingFolder.TrimEnd( '\\', '/' );

				if( !path.StartsWith( workingFolder, StringComparison.OrdinalIgnoreCase ) )
					return null;

				path = path.Substring( workingFolder.Length );
			}

			return FindByRelativePath( path );
		}

		/// <summary>
		/// Находит объект по его пути в справочнике (папки, разделённые "\" или "/").
		/// </summary>
		public FileReferenceObject FindByRelativePath( string path )
		{
			// Example: "/Docs/a.txt/" becomes "Docs\a.txt". A path made only of separators becomes
			// empty and gives null.
			path = NormalizePath( path );

			if( path.Length == 0 )
				return null;

			// The lookup matches the stored Path field against the normalized path.
			return FindOne( FileReferenceObject.FieldKeys.Path, path );
		}

		/// <summary>
		/// Stored paths use backslashes and have no leading or trailing separator.
		/// </summary>
		private static string NormalizePath( string path ) => ( path ?? String.Empty ).Replace( '/', '\\' ).Trim( '\\' );

		/// <summary>
		/// Находит папку по пути в справочнике, создавая недостающие папки.
		/// </summary>
		/// <returns>Папка, заданная путём; созданные папки сохранены, но не помещены в хранилище.</returns>
		public FolderObject CreatePath( string folderPath )
		{
			// For an empty path the loop never runs, so null is returned.
			FolderObject folder = null;
			string path = null;

			// Walks the prefixes: for "A/B/C" it looks up A, then A\B, then A\B\C. The first
			// missing level and each later level are created under the last folder found or
			// created.
			foreach( string name in NormalizePath( folderPath ).Split( new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries ) )
			{
				path = path == null ? name : path + "\\" + name;

				var existing = FindByRelativePath( path );
				if( existing != null )
				{
					// An existing object on the path that is not a folder stops the walk with an
					// exception naming that prefix.
					folder = existing as FolderObject ?? throw new InvalidOperationException( string.Format( Messages.ObjectIsNotFolderException, path ) );
					continue;
				}

				// A top-level folder is created with no parent; deeper ones are created as
				// children of the previous level.
				folder = folder != null
					? folder.CreateFolder( String.Empty, name )
					: FolderObject.Create( this, null, String.Empty, name );
			}

			return folder;
		}

		#endregion

		#region Import

		/// <summary>
		/// Добавляет файл в папку справочника.
		/// </summary>
		public FileReferenceObject AddFile( string path, FolderObject folder )
		{
			// Returns the first object in the imported list, or null when nothing was imported.
			return AddFiles( new[] { path }, new ImportParameters { DestinationFolder = folder } ).FirstOrDefault();
		}

		/// <summary>
		/// Добавляет файлы и папки (с их содержимым, если задано <see cref="ImportParameters.Recursive"/>) в папку справочника.
		/// </summary>
		/// <returns>Добавленные и обновлённые объекты.</returns>
		public List<FileReferenceObject> AddFiles( IEnumerable<string> paths, ImportParameters parameters )
		{
			if( paths == null )
				throw new ArgumentNullException( nameof( paths ) );

			if( parameters == null )
				throw new ArgumentNullException( nameof( parameters ) );

			// A destination folder is required, because every imported path is placed under it.
			if( parameters.DestinationFolder == null )
				throw new ArgumentException( nameof( parameters.DestinationFolder ), nameof( parameters ) );

			var imported = new List<FileReferenceObject>();
			Import( paths, parameters.DestinationFolder, parameters, imported );

			// Check-in runs once for all imported objects after the walk ends, even when a
			// callback stopped it early.
			if( parameters.AutoCheckIn && imported.Count > 0 )
				Desktop.Desktop.CheckIn( imported.Cast<DesktopObject>().ToList(), String.Empty, false );

			// Imported objects build up across calls that share one parameters object.
			if( parameters.ImportedObjects == null )
				parameters.ImportedObjects = imported;
			else
				parameters.ImportedObjects.AddRange( imported );

			return imported;
		}

		/// <summary>
		/// Returns false when the import is to stop.
		/// </summary>
		private bool Import( IEnumerable<string> paths, FolderObject folder, ImportParameters parameters, List<FileReferenceObject> imported )
		{
			foreach( string path in paths )
			{
				try
				{
					// A false return stops the whole import, while import set to false skips only
					// this path. A name given by the callback replaces the one taken from the
					// path.
					if( !parameters.RaiseImportFile( path, out bool import, out string fileName ) )
						return false;

					if( !import )
						continue;

					if( String.IsNullOrEmpty( fileName ) )
						fileName = System.IO.Path.GetFileName( path.TrimEnd( '\\', '/' ) );

					if( Directory.Exists( path ) )
					{
						// Without Recursive a directory is skipped together with its contents.
						if( !parameters.Recursive )
							continue;

						// An existing subfolder with the same name, compared case-insensitively,
						// is reused; otherwise one is created.
						var subfolder = folder.Children.OfType<FolderObject>().FirstOrDefault( f => String.Equals( f.Name.Value, fileName, StringComparison.OrdinalIgnoreCase ) )
							?? folder.CreateFolder( String.Empty, fileName );

						// A reused subfolder counts as imported only while it is checked out by
						// the current user.
						if( subfolder.IsAdded || subfolder.IsCheckedOutByCurrentUser )
							imported.Add( subfolder );

						// A stop at any depth propagates up and ends the walk.
						if( !Import( Directory.EnumerateFileSystemEntries( path ), subfolder, parameters, imported ) )
							return false;

						continue;
					}

					var file = ImportFile( path, fileName, folder, parameters, out bool stop );
					if( stop )
						return false;

					if( file != null )
						imported.Add( file );
				}
				catch( Exception error )
				{
					// The error callback returns true to stop; otherwise the walk goes on with the
					// next path.
					if( parameters.RaiseError( path, error ) )
						return false;
				}
			}

			return true;
		}

		private FileReferenceObject ImportFile( string path, string fileName, FolderObject folder, ImportParameters parameters, out bool stop )
		{
			stop = false;

			// Only FileObject children are checked for a name clash, so a same-named folder does
			// not count as an existing file.
			var existing = folder.Children.OfType<FileObject>().FirstOrDefault( f => String.Equals( f.Name.Value, fileName, StringComparison.OrdinalIgnoreCase ) );

			if( existing != null )
			{
				if( !parameters.RaiseFileExists( path, fileName, folder.Name.Value, out bool overwrite, out string newFileName, out _ ) )
				{
					stop = true;
					return null;
				}

				if( overwrite )
				{
					// Overwrite checks the file out when needed and clears the read-only flag on
					// the local copy. It then copies the source over the copy and saves it through
					// an empty edit session.
					if( !existing.IsCheckedOutByCurrentUser )
						existing.CheckOut();

					string localPath = existing.GetSafeLocalPath();
					var localFile = new FileInfo( localPath );
					if( localFile.Exists )
						localFile.IsReadOnly = false;
					File.Copy( path, localPath, true );

					using( var session = new EditSession( existing ) )
						session.EndChanges();

					return existing;
				}

				// Without overwrite, a new name that differs from the old one case-insensitively
				// imports the file under that name; an empty or unchanged name skips the file.
				if( String.IsNullOrEmpty( newFileName ) || String.Equals( newFileName, fileName, StringComparison.OrdinalIgnoreCase ) )
					return null;

				fileName = newFileName;
			}

			// Example: "report.pdf" gives "pdf". If no type matches and CreateClasses is set, a
			// type named "PDF" is created. A file without an extension or a type falls back to
			// FileBase.
			string extension = System.IO.Path.GetExtension( fileName ).TrimStart( '.' );
			FileType type = Classes.GetFileTypeByExtension( extension );
			if( type == null && parameters.CreateClasses && extension.Length > 0 )
				type = Classes.CreateFileType( extension.ToUpperInvariant(), String.Empty, extension );

			return folder.CreateFile( path, String.Empty, fileName, type ?? Classes.FileBase );
		}

		#endregion

		/// <summary>
		/// Загружает последние версии файлов во внутреннюю папку рабочего каталога.
		/// </summary>
		public static void GetHeadRevision( IEnumerable<FileObject> files )
		{
			// A null collection does nothing.
			if( files == null )
				return;

			foreach( var file in files )
				file.GetHeadRevision();
		}
	}
}
