/*
 * Returns preview images and page counts for files through the server connection's viewer service.
 * The file extension and any previewer Guids select a FilePreviewType. That type goes into a
 * ServiceCallbackOwnerInfo, which ViewerService.GetCallback turns into a previewer that renders or
 * counts pages. Failures are not reported: a file with no matching preview type, or a previewer
 * that throws, yields null image data or a page count of 1.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using SelroLia.DOCs.Model.References.Files;

namespace SelroLia.DOCs.Model.FilePreview.Service
{
	public static class FilePreviewImageManager
	{
		public static byte[] GetImageData( FileObject file, int pageIndex )
		{
			if ( file == null )
				throw new ArgumentNullException( "file" );

			// The head revision is fetched before LocalPath is read, so the path handed on is the
			// local copy for that revision.
			file.GetHeadRevision();

			// The file's class supplies custom and default previewer Guids, while the other
			// overloads pass Guid.Empty for both.
			return GetImage( file.LocalPath, pageIndex, file.Class.CustomFilePreviewerGuid, file.Class.DefaultFilePreviewerGuid, file.Reference.Connection );
		}

		public static byte[] GetImageData( string fileName, int pageIndex, ServerConnection connection )
		{
			// A missing file raises ArgumentNullException, not FileNotFoundException, so callers
			// catching argument errors see this case too.
			if ( !File.Exists( fileName ) )
				throw new ArgumentNullException( "fileName" );

			if ( connection == null )
				throw new ArgumentNullException( "connection" );

			return GetImage( fileName, pageIndex, Guid.Empty, Guid.Empty, connection );
		}

		public static int GetImagePageCount( string fileName, ServerConnection connection )
		{
			if ( !File.Exists( fileName ) )
				throw new ArgumentNullException( "fileName" );

			if ( connection == null )
				throw new ArgumentNullException( "connection" );

			return GetImagePageCount( fileName, Guid.Empty, Guid.Empty, connection );
		}

        private static ServiceCallbackOwnerInfo GetCallbackInfo(string fileName, Guid customFilePreviewerGuid, Guid defaultFilePreviewerGuid, ServerConnection connection)
		{
			// Normalizes the extension for lookup, for example "Plan.DWG" gives ".DWG", then
			// "DWG", then "dwg"; a name without an extension gives an empty string.
			string extension = Path.GetExtension( fileName ).TrimStart( '.' ).ToLower();

			var type = connection.FilePreviewers.GetFilePreviewType( customFilePreviewerGuid, defaultFilePreviewerGuid, extension );
			if ( type == null )
				return null;

			// The callback info carries the connection parameters in serialized form together with
			// the chosen preview type.
			return new ServiceCallbackOwnerInfo( connection.ConnectionParameters ) { Type = type };
		}

		private static byte[] GetImage( string fileName, int pageIndex, Guid customFilePreviewerGuid, Guid defaultFilePreviewerGuid, ServerConnection connection )
		{
			var callbackInfo = GetCallbackInfo( fileName, customFilePreviewerGuid, defaultFilePreviewerGuid, connection );
			if ( callbackInfo == null )
				return null;

			var previewer = connection.ViewerService.GetCallback( callbackInfo );
			try
			{
				// Any exception from the previewer is swallowed and the method falls through to
				// return null.
				return previewer.GetPreviewImage( callbackInfo.OwnerId, fileName, pageIndex );
			}
			catch
			{
			}

			return null;
		}

		private static int GetImagePageCount( string fileName, Guid customFilePreviewerGuid, Guid defaultFilePreviewerGuid, ServerConnection connection )
		{
            var callbackInfo = GetCallbackInfo(fileName, customFilePreviewerGuid, defaultFilePreviewerGuid, connection);
			// Files with no preview type count as one page, the same value returned when the
			// previewer throws.
			if (callbackInfo == null)
				return 1;

			var previewer = connection.ViewerService.GetCallback( callbackInfo );
			try
			{
				return previewer.GetImagePageCount( callbackInfo.OwnerId, fileName );
			}
			catch
			{
			}

			return 1;
		}
	}
}
