/*
 * Keeps a companion ".tfr" file in step with the main file's lifecycle. The companion lives next
 * to the local file and on the file server under the key "{Id}_tfr". On check-in, a local
 * companion that differs from the server copy is uploaded, and if there is no local companion the
 * server copy is deleted. Undoing a check-out deletes a local companion that differs from the
 * server. Loading the head revision drops a local companion that has no server entry, and clearing
 * the recycle bin removes both copies. GetTfrFileInfo supplies the key, name and path that every
 * other method uses, and IsActual decides what "differs" means.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.FileServer.Contract;
using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.Files
{
	public class GrbFileObject : FileObject
	{
		internal GrbFileObject( FileReference reference ) : base( reference )
		{
		}
		
		/// <summary>
		/// The base check-in runs first, and the companion is synced afterwards. When the local
		/// companion is missing, its server copy is deleted by key rather than left behind.
		/// </summary>
		protected override void OnCheckIn( bool keepCheckedOut )
		{
			base.OnCheckIn( keepCheckedOut );
			
			var tfrFileInfo = GetTfrFileInfo();
			
			if( File.Exists( tfrFileInfo.Item3 ) )
			{
				if( !IsActual( tfrFileInfo.Item1, tfrFileInfo.Item3 ) )
					UploadTfrFile( tfrFileInfo.Item3, tfrFileInfo.Item1 );
			}
			else
			{
				Reference.GetFileServer( Server ).DeleteFileByKey( Server.Value.Storage, tfrFileInfo.Item1 );
			}
		}
		
		protected override void OnUndoCheckOut()
		{
			base.OnUndoCheckOut();
			
			var tfrFileInfo = GetTfrFileInfo();
			
			// A local companion with no server entry also counts as not actual, so undoing a
			// check-out deletes it along with any unsubmitted edits.
			if( !File.Exists( tfrFileInfo.Item3 ) )
				return;
			
			if( !IsActual( tfrFileInfo.Item1, tfrFileInfo.Item3 ) )
				File.Delete( tfrFileInfo.Item3 );
		}
		
		private void UploadTfrFile( string filePath, string fileKey )
		{
			Reference.GetFileServer( Server ).UploadFileByKey( Server.Value.Storage, fileKey, filePath );
		}
		
		/// <summary>
		/// Returns at most one path. The local directory is created first so that the local path
		/// handed to the server call has a parent folder.
		/// </summary>
		public System.Collections.Generic.ICollection<String> LoadTfrFiles()
		{
			var directoryInfo = new DirectoryInfo( System.IO.Path.GetDirectoryName( LocalPath ) );
			if( !directoryInfo.Exists )
				directoryInfo.Create();
			
			var tfrFileInfo = GetTfrFileInfo();
			// The local companion is preferred only while the current user holds the check-out.
			// Otherwise the server head revision is requested, and an empty result yields an empty
			// list.
			if( File.Exists( tfrFileInfo.Item3 ) && IsCheckedOutByCurrentUser )
				return new List<string>( 1 ) { tfrFileInfo.Item3 };
			
			var path = Reference.GetFileServer( Server ).GetFileByKeyHeadRevision( Server.Value.Storage, tfrFileInfo.Item1, tfrFileInfo.Item3, tfrFileInfo.Item2 );
			
			if( !string.IsNullOrEmpty( path ) )
				return new List<string>( 1 ) { path };
			
			return new List<string>();
		}
		
		public bool HasTfrFilesOnServer()
		{
			var tfrFileInfo = GetTfrFileInfo();
			return Reference.GetFileServer( Server ).GetServerFileByKeyProperties( tfrFileInfo.Item1, Server.Value.Storage ) != null;
		}
		
		/// <summary>
		/// Returns (key, file name, full path). For example, Id 42 and LocalPath C:\w\part.grb give
		/// ("42_tfr", "part.grb.tfr", "C:\w\part.grb.tfr").
		/// </summary>
		internal (string, string, string) GetTfrFileInfo()
		{
			var directoryInfo = new DirectoryInfo( System.IO.Path.GetDirectoryName( LocalPath ) );
			
			var fileKey = $"{Id}_tfr";
			
			var tfrFileName = System.IO.Path.GetFileName( LocalPath ) + ".tfr";
			var tfrFilePath = System.IO.Path.Combine( directoryInfo.FullName, tfrFileName );
			
			return ( fileKey, tfrFileName, tfrFilePath );
		}
		
		/// <summary>
		/// Returns false when the server has no entry. Otherwise the UTC write time and the size
		/// must match. A server checksum of 0 skips the Adler-32 comparison.
		/// </summary>
		bool IsActual( String fileKey, String localFile )
		{
			FileProperties serverFileProperties = Reference.GetFileServer( Server ).GetServerFileByKeyProperties( fileKey, Server.Value.Storage );

			if( serverFileProperties == null )
				return false;

			var fileInfo = new FileInfo( localFile );
			return ( fileInfo.LastWriteTimeUtc == serverFileProperties.LastWriteTime ) &&
				( fileInfo.Length == serverFileProperties.Size ) &&
				( serverFileProperties.Checksum == 0 || serverFileProperties.Checksum == Adler32.CalculateChecksum( fileInfo ) );
		}

		internal override void GetHeadRevision( bool loadLinkedFiles, HashSet<Guid> loadedFiles = null )
		{
			base.GetHeadRevision( loadLinkedFiles, loadedFiles );

			ClearLocalTfrFileIfNeed();
		}

		internal override async ValueTask GetHeadRevisionAsync( bool loadLinkedFiles, HashSet<Guid> loadedFiles = null, CancellationToken token = default )
		{
			await base.GetHeadRevisionAsync( loadLinkedFiles, loadedFiles, token ).ConfigureAwait( false );

			// The condition is A || (B && C && D). When it is true, SourceVersion is tested;
			// otherwise Version is tested. If the user is not the check-out holder but the other
			// three conditions hold, SourceVersion is 0, so nothing is cleared.
			if( ( IsCheckedOutByCurrentUser || IsCheckedOut && !IsActualVersion && _baseObject.ObjectInfo.SourceVersion == 0 ? _baseObject.ObjectInfo.SourceVersion : _baseObject.ObjectInfo.Version ) > 0 )
				ClearLocalTfrFileIfNeed();
		}

		/// <summary>
		/// Deletes the local companion only when the server has no entry for its key. Delete
		/// failures are swallowed, but a failing server lookup still throws because it sits outside
		/// the try block.
		/// </summary>
		void ClearLocalTfrFileIfNeed()
		{
			var tfrFileInfo = GetTfrFileInfo();

			FileProperties serverFileProperties = Reference.GetFileServer( Server ).GetServerFileByKeyProperties( tfrFileInfo.Item1, Server.Value.Storage );

			try
			{
				if( serverFileProperties == null && File.Exists( tfrFileInfo.Item3 ) )
					File.Delete( tfrFileInfo.Item3 );
			}
			catch
			{ }
		}

		protected override void OnClearRecycleBin()
		{
			base.OnClearRecycleBin();
			
			var tfrFileInfo = GetTfrFileInfo();
			
			if( File.Exists( tfrFileInfo.Item3 ) )
				File.Delete( tfrFileInfo.Item3 );
			
			Reference.GetFileServer( Server ).DeleteFileByKey( Server.Value.Storage, tfrFileInfo.Item1 );
		}
	}
}
