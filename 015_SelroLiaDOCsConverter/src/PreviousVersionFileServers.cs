using System;
using System.Collections.Generic;
using System.IO;

using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.Converter
{
	/// <summary>
	/// The file storages of the old database and the files the import found in them. The storage
	/// with id 0 is the wizard's folder for temporary files (drafts' drawings and unpacked
	/// archives go there); the others are read from the old database, and the user gives each
	/// its local path (realPath). The paths entered are kept in the temp folder between runs.
	/// </summary>
	[Serializable]
	public class PreviousVersionFileServers
	{
		private string serverName;
		private string databaseName;
		private string userName;
		private string password;

		[Serializable]
		public class FileServer
		{
			public int fileServerID { get; set; }
			public string fileServerName { get; set; }
			public string fileServerAddress { get; set; }
			public string serverPlaceAddress { get; set; }
			public string realPath { get; set; }

			public FileServer(int id, string name, string address, string placeAddress, string path)
			{
				fileServerID = id;
				fileServerName = name;
				fileServerAddress = address;
				serverPlaceAddress = placeAddress;
				realPath = path;
			}

			/// <summary>
			/// The local path reaches the storage's folder.
			/// </summary>
			public bool IsFileServerDir()
			{
				return !string.IsNullOrEmpty(realPath) && Directory.Exists(realPath);
			}

			/// <summary>
			/// The folder exists and, when asked, can be written to.
			/// </summary>
			public static bool IsValidDirectory(string path, out string message, bool checkReadOnly)
			{
				message = null;
				if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
				{
					message = string.Format(Properties.Resources.FolderNotFound, path);
					return false;
				}
				if (checkReadOnly)
				{
					try
					{
						string probe = Path.Combine(path, Path.GetRandomFileName());
						File.WriteAllText(probe, string.Empty);
						File.Delete(probe);
					}
					catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
					{
						message = string.Format(Properties.Resources.FolderReadOnly, path);
						return false;
					}
				}
				return true;
			}
		}

		public PreviousVersionFileServers(string ServerName, string DatabaseName, string UserName, string Password)
		{
			serverName = ServerName;
			databaseName = DatabaseName;
			userName = UserName;
			password = Password;
		}

		public PreviousVersionFileServers()
		{
		}

		public List<FileServer> previousfileservers = new List<FileServer>();

		/// <summary>
		/// The same storages, as the import actions look them up.
		/// </summary>
		public List<FileServer> previousservers
		{
			get { return previousfileservers; }
		}

		/// <summary>
		/// The files the import took from the storages, by the destination object's guid.
		/// </summary>
		[NonSerialized]
		public Dictionary<Guid, PreviousVersionFileParams> previousFiles = new Dictionary<Guid, PreviousVersionFileParams>();

		public void LoadFromServer(string tempFolder)
		{
			previousfileservers.Clear();
			previousfileservers.Add(new FileServer(0, Properties.Resources.FileStorageFolder, string.Empty, string.Empty, tempFolder));
			using (var dbGateway = DatabaseGateway.CreateSqlGateway(serverName, databaseName, userName, password, 1433, 600))
			using (var session = new DatabaseSession(dbGateway))
			using (var result = session.Database.ExecuteReader(
				"Select s.StorageID, isnull(f.ServerName,''), isnull(f.ServerAddress,''), isnull(s.StoragePath,'') From Storages s Left Outer Join FileServers f on s.ServerID = f.ServerID Order by s.StorageID"))
				while (result.Read())
					previousfileservers.Add(new FileServer(result.GetInt32(0), result.GetString(1), result.GetString(2), result.GetString(3), result.GetString(3)));
			LoadSettings();
		}

		public void SaveSettings()
		{
			XmlFileSerializer serializer = new XmlFileSerializer("_fileServers.xml", Path.GetTempPath());
			serializer.Write(this, FileMode.Create, FileAccess.Write, FileShare.None);
		}

		/// <summary>
		/// Takes the local paths entered in an earlier run for the storages still there.
		/// </summary>
		public void LoadSettings()
		{
			XmlFileSerializer serializer = new XmlFileSerializer("_fileServers.xml", Path.GetTempPath());
			PreviousVersionFileServers saved = serializer.ReadPreviousVersionFileServers(FileMode.Open);
			if (saved == null)
				return;
			foreach (FileServer server in saved.previousfileservers)
			{
				FileServer current = previousfileservers.Find(s => s.fileServerID == server.fileServerID);
				if (current != null && current.fileServerID != 0)
					current.realPath = server.realPath;
			}
		}

		/// <summary>
		/// The local path of a storage; null for a storage the old database does not list.
		/// </summary>
		public string GetPath(int fileServerID)
		{
			FileServer server = previousfileservers.Find(s => s.fileServerID == fileServerID);
			return server == null ? null : server.realPath;
		}

		public PreviousVersionFileParams GetFile(Guid guid)
		{
			PreviousVersionFileParams file;
			previousFiles.TryGetValue(guid, out file);
			return file;
		}
	}

	/// <summary>
	/// One file of the old database: the storage and file id it is kept under, its name there,
	/// its title and the name it is given in the destination.
	/// </summary>
	public class PreviousVersionFileParams
	{
		public Guid guid;
		public int fileServerID;
		public int fileid;
		public string oldFileName;
		public string filetitle;
		public string changedFileName;

		public PreviousVersionFileParams(Guid guid, int fileServerID, int fileid, string oldFileName, string filetitle, string changedFileName)
		{
			this.guid = guid;
			this.fileServerID = fileServerID;
			this.fileid = fileid;
			this.oldFileName = oldFileName;
			this.filetitle = filetitle;
			this.changedFileName = changedFileName;
		}
	}

	/// <summary>
	/// The archivers the old database packed documents with: the archive's extension and the
	/// unpacking command (program and arguments with &lt;Path&gt; and &lt;Archive&gt;); the user
	/// gives the archiver's folder (fullPath) and whether its archives are unpacked (extract).
	/// </summary>
	[Serializable]
	public class PreviousVersionArchivators
	{
		private string serverName;
		private string databaseName;
		private string userName;
		private string password;

		[Serializable]
		public class Archivator
		{
			public int archiverID { get; set; }
			public string name { get; set; }
			public string extension { get; set; }
			public string unpackOptions { get; set; }
			public bool extract { get; set; }
			public string fullPath { get; set; }
		}

		public PreviousVersionArchivators(string ServerName, string DatabaseName, string UserName, string Password)
		{
			serverName = ServerName;
			databaseName = DatabaseName;
			userName = UserName;
			password = Password;
		}

		public PreviousVersionArchivators()
		{
		}

		public List<Archivator> Archivators = new List<Archivator>();

		public void LoadFromServer(string tempFolder)
		{
			Archivators.Clear();
			using (var dbGateway = DatabaseGateway.CreateSqlGateway(serverName, databaseName, userName, password, 1433, 600))
			using (var session = new DatabaseSession(dbGateway))
			using (var result = session.Database.ExecuteReader(
				"Select ArchiverID, isnull(Name,''), isnull(Extension,''), isnull(UnpackOptions,'') From Archivers Order by ArchiverID"))
				while (result.Read())
					Archivators.Add(new Archivator { archiverID = result.GetInt32(0), name = result.GetString(1), extension = result.GetString(2), unpackOptions = result.GetString(3) });
			LoadSettings();
		}

		public void SaveSettings()
		{
			XmlFileSerializer serializer = new XmlFileSerializer("_archivators.xml", Path.GetTempPath());
			serializer.Write(this, FileMode.Create, FileAccess.Write, FileShare.None);
		}

		public void LoadSettings()
		{
			XmlFileSerializer serializer = new XmlFileSerializer("_archivators.xml", Path.GetTempPath());
			PreviousVersionArchivators saved = serializer.ReadPreviousVersionArchivators(FileMode.Open);
			if (saved == null)
				return;
			foreach (Archivator archivator in saved.Archivators)
			{
				Archivator current = Archivators.Find(a => a.archiverID == archivator.archiverID);
				if (current != null)
				{
					current.extract = archivator.extract;
					current.fullPath = archivator.fullPath;
				}
			}
		}
	}
}
