using System;
using System.IO;
using System.Threading;

using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.RPC.Client;

using RequestProcessor = SelroLia.DOCs.Model.Internal.Connection.RequestProcessor;

namespace SelroLia.DOCs.Model.Mail
{
	/// <summary>
	/// A file attached to a mail item. A new attachment is a local file, uploaded to the mail file
	/// storage when its item is saved; a stored one is downloaded to a local file on demand.
	/// </summary>
	public class FileAttachment : Attachment
	{
		private readonly string _name;
		private readonly long _size;
		private string _filePath;

		/// <summary>
		/// Attaches a local file.
		/// </summary>
		public FileAttachment(string filePath)
		{
			if (string.IsNullOrEmpty(filePath))
				throw new ArgumentNullException(nameof(filePath));

			var info = new FileInfo(filePath);
			if (!info.Exists)
				throw new FileNotFoundException(filePath, filePath);

			_filePath = info.FullName;
			_name = info.Name;
			_size = info.Length;
		}

		/// <summary>
		/// Attaches the content of a stream under the given file name (kept in a temporary file).
		/// </summary>
		public FileAttachment(string name, Stream stream)
		{
			if (string.IsNullOrEmpty(name))
				throw new ArgumentNullException(nameof(name));
			if (stream == null)
				throw new ArgumentNullException(nameof(stream));

			_name = name;
			_filePath = GetLocalPath(Guid.NewGuid().ToString("N"), name);

			using (var file = File.Create(_filePath))
				stream.CopyTo(file);

			_size = new FileInfo(_filePath).Length;
		}

		/// <summary>
		/// A stored attachment; a local one (an image of a message body read from the mail server)
		/// already lies in the temporary files under its name.
		/// </summary>
		internal FileAttachment(Data.Mail.FileAttachment attachmentData, bool isLocal)
			: base(attachmentData)
		{
			_name = attachmentData.FileName;
			_size = attachmentData.Size;

			if (isLocal && FilesManager.TryGetTemporaryFile(attachmentData.FileName, out var file))
				_filePath = file.FullPath;
		}

		/// <summary>
		/// Used for subclasses: the stored extended data is handed to SetData.
		/// </summary>
		protected FileAttachment(object attachmentData)
			: this(ValidateData<Data.Mail.FileAttachment>(attachmentData), false)
		{
			SetData(((Data.Mail.FileAttachment)attachmentData).ExtendedData);
		}

		public override string Name => _name;

		/// <summary>
		/// The file size in bytes.
		/// </summary>
		public long Size => _size;

		public override bool IsFile => true;

		/// <summary>
		/// The local file of the attachment; a stored attachment is there only after
		/// <see cref="DownloadFile"/>.
		/// </summary>
		public string FilePath => _filePath ?? (_filePath = GetLocalPath("MailAttachments" + Path.DirectorySeparatorChar + Id, _name));

		/// <summary>
		/// Fetches a stored attachment into <see cref="FilePath"/> unless it is there already.
		/// </summary>
		public void DownloadFile()
		{
			var path = FilePath;
			if (File.Exists(path))
				return;

			var account = Owner?.Account ?? throw new FileNotFoundException(path, path);

			using (var stream = account.DownloadFile(this) ?? throw new FileNotFoundException(path, path))
			using (var file = File.Create(path))
				stream.CopyTo(file);
		}

		/// <summary>
		/// Uploads the local file to the mail file storage under the guid the item refers to it by.
		/// </summary>
		internal void UploadFile(ServerConnection connection, Guid guid)
		{
			UploadFile(connection, guid, FilePath, CancellationToken.None);
		}

		internal static void UploadFile(ServerConnection connection, Guid guid, string path, CancellationToken token)
		{
			token.ThrowIfCancellationRequested();

			var message = new FileUpload
			{
				Parameters = connection.ConnectionParameters.ToServerParameters(connection),
				Guid = guid,
			};

			using (var stream = File.OpenRead(path))
				RequestProcessor.Handle(connection.MailFileServer.UploadFile(message, stream, new ClientCallContext(token)));
		}

		protected virtual string GetData() { return string.Empty; }

		protected virtual void SetData(string data) { }

		/// <summary>
		/// Subclasses record their assembly-qualified type and GetData output so they can be
		/// rebuilt; the plain class writes neither.
		/// </summary>
		internal override Data.Mail.Attachment ToServerAttachment()
		{
			var attachment = new Data.Mail.FileAttachment
			{
				Key = new PrimaryKey { Id = Id },
				FileName = Name,
				Size = Size,
			};

			var type = GetType();
			if (type != typeof(FileAttachment))
			{
				attachment.ExtendedType = type.AssemblyQualifiedName;
				attachment.ExtendedData = GetData();
			}

			return attachment;
		}

		private static string GetLocalPath(string folder, string name)
		{
			var directory = Path.Combine(FilesManager.SessionTempDirectory, folder);
			Directory.CreateDirectory(directory);
			return Path.Combine(directory, name);
		}
	}
}
