/*
 * Carries an upload request: the base load arguments plus a required content stream and the file
 * properties.
 */
using System;
using System.IO;
using SelroLia.DOCs.FileServer.Contract;

namespace SelroLia.DOCs.FileServerClient
{
	public sealed class FileUploadParameters : FileLoadParameters
	{
		public FileUploadParameters(string storage,
			int fileId,
			string fileName,
			int version,
			Stream stream,
			FileProperties properties = null) : base(storage, fileId, fileName, version)
		{
			if (stream == null)
				throw new ArgumentNullException(nameof(stream));

			this.Stream = stream;
			// A null argument becomes a new FileProperties, so Properties is never null.
			this.Properties = properties ?? new FileProperties();
		}

		public Stream Stream { get; }

		public FileProperties Properties { get; }
	}
}
