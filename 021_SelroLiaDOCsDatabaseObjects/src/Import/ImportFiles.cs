/*
 * Holds the pieces used to move and report imported files. FailedObjectDescription records why an
 * object failed to import and formats it as one localized line. FileProvider is the abstract store
 * for files addressed by key, version and relative path, and copies between providers by
 * streaming. DirectFileProvider maps each address to a file on disk and uses a plain file copy
 * when both sides are direct providers. LocalStorageFileProvider places every file at
 * directory/key id/version.
 */
namespace SelroLia.DOCs.DatabaseObjects.Import
{
	using System;
	using System.IO;

	using Common.Helpers;

	using Data;

	/// <summary>
	/// Represents failed object data, i.e. objects that could not be imported.
	/// </summary>
	public sealed class FailedObjectDescription
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FailedObjectDescription"/> class.
		/// </summary>
		/// <param name="referenceName">Name of the reference.</param>
		/// <param name="objectNameInDB">The object name that is saved in the database.</param>
		/// <param name="objectDatabaseId">The object Id.</param>
		/// <param name="failReason">Reason why the object could not be imported.</param>
		///
		public FailedObjectDescription(string referenceName, string objectNameInDB, int objectDatabaseId, string failReason)
		{
			ReferenceName = referenceName;
			ObjectNameInDB = objectNameInDB;
			ObjectDatabaseId = objectDatabaseId;
			FailReason = failReason;
		}

		/// <summary>
		/// ToString prints ParentId only when it is greater than zero, so zero means "no parent".
		/// </summary>
		public FailedObjectDescription(string referenceName, string objectNameInDB, int objectDatabaseId, int parentId, string failReason) : this(referenceName, objectNameInDB, objectDatabaseId, failReason)
		{
			ParentId = parentId;
		}

		public FailedObjectDescription(string referenceName, ReferenceDataObjectDbInfo referenceObject, string failReason)
			: this(referenceName, referenceObject.NameInDB, referenceObject.DatabaseId, failReason)
		{
		}

		/// <summary>
		/// Gets or sets the name of the reference.
		/// </summary>
		/// <value>The name of the reference.</value>
		///
		public string ReferenceName { get; set; }

		/// <summary>
		/// Gets or sets the object name that is saved in the database.
		/// </summary>
		public string ObjectNameInDB { get; set; }

		/// <summary>
		/// Gets or sets the object Id.
		/// </summary>
		public int ObjectDatabaseId { get; set; }

		public int ParentId { get; set; }

		/// <summary>
		/// Reason why the object could not be imported.
		/// </summary>
		public string FailReason { get; set; }

		/// <summary>
		/// Returns a <see cref="string"/> that represents this instance.
		/// </summary>
		/// <returns>A <see cref="string"/> that represents this instance.</returns>
		///
		public override string ToString()
		{
			// For ReferenceName "Docs", ID 5, ParentId 0, an empty name and reason "X", the result
			// is "<Reference>: 'Docs'; ID=5; <Reason>: X", where the bracketed labels are
			// localized resource texts.
			string parent = ParentId > 0 ? string.Format("{0}={1}; ", "ParentId", ParentId) : "";
			string name = !string.IsNullOrEmpty(ObjectNameInDB) ? ServerResources.Strings.Texts.Name + ": '" + ObjectNameInDB + "'; " : "";
			string reason = ServerResources.Strings.Texts.Reason + ": " + FailReason;

			string result = string.Format("{0}: '{1}'; ID={2}; ", ServerResources.Strings.Texts.Reference, ReferenceName, ObjectDatabaseId);

			// The optional parent and name parts are either empty or end in "; ", so they can be
			// appended directly between the ID and the reason.
			if (!string.IsNullOrWhiteSpace(parent))
			{
				result += parent;
			}

			if (!string.IsNullOrWhiteSpace(name))
			{
				result += name;
			}

			result += reason;

			return result;
		}
	}

	public abstract class FileProvider
	{
		public abstract string PathName { get; }

		public abstract Stream OpenSourceFile(GuidKey fileKey, int version, string relativePath);

		public abstract Stream CreateDestinationFile(GuidKey fileKey, int version, string relativePath);

		public abstract void TryGetFilePrameters(GuidKey sourceFileKey, int sourceVersion, string relativePath, out Int64? length, out DateTime? modifyTime);

		public abstract bool FileExists(GuidKey fileKey, int version, string relativePath);

		/// <summary>
		/// Показывает выбрасывать ли исключение в случае, если файл, который попытались скопировать в другой провайдер файлов, не существует.
		/// </summary>
		public virtual bool ThrowSourceNotExistsException => true;

		public virtual void CopyFile(
			GuidKey sourceFileKey,
			int sourceVersion,
			GuidKey destinationFileKey,
			int destinationVersion,
			string relativePath,
			FileProvider destinationFileProvider)
		{
			if (destinationFileProvider == null)
			{
				throw new ArgumentNullException("destinationFileProvider");
			}

			Stream sourceStream = null;
			// When missing sources should throw, FileExists is not consulted and OpenSourceFile's
			// own failure surfaces. Otherwise existence is checked first, and a missing file
			// leaves sourceStream null.
			if (ThrowSourceNotExistsException || FileExists(sourceFileKey, sourceVersion, relativePath))
			{
				sourceStream = OpenSourceFile(sourceFileKey, sourceVersion, relativePath);
			}

			// A missing source is skipped silently only when exceptions are turned off, and in
			// that case no destination file is created.
			if (sourceStream == null && !ThrowSourceNotExistsException)
			{
				return;
			}

			using (Stream destinationStream = destinationFileProvider.CreateDestinationFile(destinationFileKey, destinationVersion, relativePath))
			{
				// Copies in 65000-byte chunks until Read returns zero, which marks the end of the
				// source stream.
				byte[] buffer = new byte[65000];
				while (true)
				{
					int count = sourceStream.Read(buffer, 0, 65000);
					if (count <= 0)
					{
						break;
					}

					destinationStream.Write(buffer, 0, count);
				}

				destinationStream.Close();
				// The source stream is not held by the using block, so it is closed here
				// explicitly.
				sourceStream.Close();
			}
		}
	}

	public abstract class DirectFileProvider : FileProvider
	{
		protected abstract string GetFileName(GuidKey fileKey, int version, string relativePath);

		public DirectFileProvider()
		{
		}

		public override Stream OpenSourceFile(GuidKey fileKey, int version, string relativePath)
		{
			// The file is opened read-only and shared for reading, so other readers may open it at
			// the same time.
			return File.Open(PathHelper.GetLongPath(GetFileName(fileKey, version, relativePath), false), FileMode.Open, FileAccess.Read, FileShare.Read);
		}

		public override Stream CreateDestinationFile(GuidKey fileKey, int version, string relativePath)
		{
			var fileName = PathHelper.GetLongPath(GetFileName(fileKey, version, relativePath), false);
			FileInfo destinationFileInfo = new FileInfo(fileName);

			// The read-only flag is cleared first, because FileMode.Create truncates an existing
			// file and cannot do so while the file is read-only. The directory is created so the
			// first version of a key gets its folder.
			if (destinationFileInfo.Exists)
			{
				destinationFileInfo.IsReadOnly = false;
			}
			Directory.CreateDirectory(destinationFileInfo.DirectoryName);

			return File.Open(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
		}

		public override void TryGetFilePrameters(GuidKey sourceFileKey, int sourceVersion, string relativePath, out Int64? length, out DateTime? modifyTime)
		{
			var sourceFileName = GetFileName(sourceFileKey, sourceVersion, relativePath);
			// Both outputs are null when no file name is produced or the file does not exist.
			if (!string.IsNullOrEmpty(sourceFileName))
			{
				var sourceFileInfo = new FileInfo(sourceFileName);
				if (sourceFileInfo.Exists)
				{
					length = sourceFileInfo.Length;
					try
					{
						// If the last write time throws ArgumentOutOfRangeException, the creation
						// time is used instead, and if that also throws, the time stays null.
						modifyTime = sourceFileInfo.LastWriteTime;
					}
					catch (ArgumentOutOfRangeException)
					{
						try
						{
							modifyTime = sourceFileInfo.CreationTime;
						}
						catch (ArgumentOutOfRangeException)
						{
							modifyTime = null;
						}
					}

					return;
				}
			}

			length = null;
			modifyTime = null;
		}

		public override void CopyFile(
			GuidKey sourceFileKey,
			int sourceVersion,
			GuidKey destinationFileKey,
			int destinationVersion,
			string relativePath,
			FileProvider destinationFileProvider)
		{
			// The direct disk copy is used only when the destination is also a DirectFileProvider,
			// because its GetFileName is needed for the target path. Any other destination falls
			// back to streaming.
			DirectFileProvider directDestinationFileProvider = destinationFileProvider as DirectFileProvider;
			if (directDestinationFileProvider == null)
			{
				base.CopyFile(sourceFileKey, sourceVersion, destinationFileKey, destinationVersion, relativePath, destinationFileProvider);
				return;
			}

			// Uses the same skip rule as the base copy: a missing source is ignored only when
			// exceptions are turned off.
			if (!ThrowSourceNotExistsException && !FileExists(sourceFileKey, sourceVersion, relativePath))
			{
				return;
			}

			var sourceFilePath = GetFileName(sourceFileKey, sourceVersion, relativePath);
			FileInfo destinationFileInfo = new FileInfo(
				directDestinationFileProvider.GetFileName(destinationFileKey, destinationVersion, relativePath));

			if (destinationFileInfo.Exists)
			{
				destinationFileInfo.IsReadOnly = false;
			}

			Directory.CreateDirectory(destinationFileInfo.DirectoryName);

			File.Copy(PathHelper.GetLongPath(sourceFilePath, false), destinationFileInfo.FullName, true);
			// Refresh reloads the attributes of the newly copied file, so clearing the read-only
			// flag acts on the file File.Copy just wrote.
			destinationFileInfo.Refresh();
			destinationFileInfo.IsReadOnly = false;
		}
	}

	public class LocalStorageFileProvider : DirectFileProvider
	{
		public LocalStorageFileProvider(string directory)
		{
			// The path is normalized once here, and every file name is built from this normalized
			// directory.
			Directory = PathHelper.GetPlatformDependentPath(directory);
		}

		public string Directory { get; }

		public override string PathName => Directory;

		protected override string GetFileName(GuidKey fileKey, int version, string relativePath)
		{
			if (fileKey == null)
			{
				throw new ArgumentNullException("fileKey");
			}

			// relativePath is ignored, so for key id K and version 3 the file is Directory/K/3.
			// Each version is a separate file under the key's folder.
			return System.IO.Path.Combine(Directory, fileKey.Id.ToString(), version.ToString());
		}

		public override bool FileExists(GuidKey fileKey, int version, string relativePath)
		{
			// Goes through GetFileName, so a null key throws ArgumentNullException rather than
			// returning false.
			return File.Exists(GetFileName(fileKey, version, relativePath));
		}
	}
}
