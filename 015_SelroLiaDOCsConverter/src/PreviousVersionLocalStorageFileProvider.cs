using System.IO;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Import;

namespace SelroLia.DOCs.Converter
{
	/// <summary>
	/// The import's source of files: a file the import found (by the guid of the object made for
	/// it) is read from its old storage's local path, under the name it had there.
	/// </summary>
	public class PreviousVersionLocalStorageFileProvider : DirectFileProvider
	{
		private readonly PreviousVersionFileServers _fileServers;

		public PreviousVersionLocalStorageFileProvider(PreviousVersionFileServers fileServers)
		{
			_fileServers = fileServers;
		}

		public override string PathName => string.Empty;

		protected override string GetFileName(GuidKey fileKey, int version, string relativePath)
		{
			PreviousVersionFileParams file = _fileServers.GetFile(fileKey.Guid);
			string path = file == null ? null : _fileServers.GetPath(file.fileServerID);
			return path == null ? null : Path.Combine(path, file.oldFileName);
		}

		public override bool FileExists(GuidKey fileKey, int version, string relativePath)
		{
			string fileName = GetFileName(fileKey, version, relativePath);
			return fileName != null && File.Exists(fileName);
		}
	}
}
