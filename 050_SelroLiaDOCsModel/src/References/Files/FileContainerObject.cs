/*
 * Keeps a working-directory folder on the file server as one packed file. Reading the latest
 * version unpacks it into the object's folder. Checkout, check-in and delete move the whole folder
 * through the storage's file server connection. The version asked for is the source version while
 * the current user has the object checked out, and the object's version otherwise. Nothing is
 * fetched for an added object or version zero. Copying to another folder first fetches the latest
 * version and then mirrors the local folder tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace SelroLia.DOCs.Model.References.Files
{
	/// <summary>
	/// Контейнер файлов: папка рабочего каталога, хранимая на файловом сервере одним упакованным файлом.
	/// </summary>
	public class FileContainerObject : FileReferenceObject
	{
		internal FileContainerObject( FileReference reference ) : base( reference )
		{
		}

		public override bool IsFileContainer => true;

		/// <summary>
		/// While the current user holds the object checked out, the source version is used instead
		/// of the object's own version. Example: source version 3 and object version 4 ask the
		/// server for 3.
		/// </summary>
		private int ServerVersion => IsCheckedOutByCurrentUser ? _baseObject.ObjectInfo.SourceVersion : _baseObject.ObjectInfo.Version;

		/// <summary>
		/// For a container both paths name a folder; the safe server path is the cross-platform
		/// form of the object's path.
		/// </summary>
		internal override string GetSafeLocalPath() => LocalPath;

		internal override string GetSafePath() => GetCrossPlatformPath();

		internal override void GetHeadRevision( bool loadLinkedFiles, HashSet<Guid> loadedFiles = null )
		{
			// An added object or version 0 is skipped: there is no fetch and no unpack, and the
			// local folder stays as it is.
			if( IsAdded || ServerVersion == 0 )
				return;

			// Finds the connection for the object's storage, then fetches that version and unpacks
			// it into the folder at the safe path.
			Reference.GetFileServer( Server ).GetHeadRevisionAndUnpack( Server.Value.Storage, Id, GetSafePath(), ServerVersion );
		}

		internal override async ValueTask GetHeadRevisionAsync( bool loadLinkedFiles, HashSet<Guid> loadedFiles = null, CancellationToken token = default )
		{
			if( IsAdded || ServerVersion == 0 )
				return;

			// Same steps as the synchronous form, but the connection is obtained asynchronously
			// and the token reaches both calls.
			var server = await Reference.GetFileServerAsync( Server, token ).ConfigureAwait( false );
			await server.GetHeadRevisionAndUnpackAsync( Server.Value.Storage, Id, GetSafePath(), ServerVersion, token ).ConfigureAwait( false );
		}

		/// <summary>
		/// Выгружает последнюю версию контейнера в папку destinationPath.
		/// </summary>
		public override string GetHeadRevision( string destinationPath )
		{
			// Fetching first means the copy below sees the freshly unpacked content.
			GetHeadRevision( false );
			CopyDirectory( GetSafeLocalPath(), destinationPath );
			return destinationPath;
		}

		public override async ValueTask<string> GetHeadRevisionAsync( string destinationPath, CancellationToken token = default )
		{
			await GetHeadRevisionAsync( false, null, token ).ConfigureAwait( false );
			CopyDirectory( GetSafeLocalPath(), destinationPath );
			return destinationPath;
		}

		/// <summary>
		/// The destination is created even when the source folder is missing, so the caller always
		/// gets an existing folder, possibly empty.
		/// </summary>
		private static void CopyDirectory( string sourcePath, string destinationPath )
		{
			Directory.CreateDirectory( destinationPath );
			if( !Directory.Exists( sourcePath ) )
				return;

			foreach( string file in Directory.EnumerateFiles( sourcePath, "*", SearchOption.AllDirectories ) )
			{
				// The relative part is the file path minus the source prefix, with leading
				// separators trimmed. Example: source C:\w\box and file C:\w\box\a\b.txt give
				// a\b.txt under the destination. Existing files are overwritten.
				string destination = System.IO.Path.Combine( destinationPath, file.Substring( sourcePath.Length ).TrimStart( '\\', '/' ) );
				Directory.CreateDirectory( System.IO.Path.GetDirectoryName( destination ) );
				File.Copy( file, destination, true );
			}
		}

		/// <summary>
		/// Unless the checkout is for deletion, the latest version is fetched before the base
		/// checks run.
		/// </summary>
		protected override bool OnCheckingOut( bool delete )
		{
			if( !delete )
				GetHeadRevision();

			return base.OnCheckingOut( delete );
		}

		protected override void OnCheckOut( bool delete )
		{
			// The storage is told of the checkout with the current server version; a checkout for
			// deletion skips this step.
			if( !delete )
				Reference.GetFileServer( Server ).CheckOutFileContainer( Server.Value.Storage, Id, GetSafePath(), ServerVersion );

			base.OnCheckOut( delete );
		}

		protected override bool OnCheckingIn( bool keepCheckedOut )
		{
			// A container checked out for deletion only has its local folder removed. Otherwise
			// the folder is checked in to the storage with the version from the system fields.
			// Either step runs before the base check-in.
			if( LockState == ReferenceObjectLockState.CheckedOutForDelete )
				Reference.GetFileServer( Server ).RemoveDirectoryFromClient( GetSafePath(), true );
			else
				Reference.GetFileServer( Server ).CheckInFileContainer( Server.Value.Storage, Id, GetSafePath(), SystemFields.Version );

			return base.OnCheckingIn( keepCheckedOut );
		}

		protected override void ValidateSaving()
		{
			base.ValidateSaving();

			// Besides the base checks, saving also validates the container's name.
			ValidateName( Name, true );
		}
	}
}
