using System.Collections;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Mail;

namespace SelroLia.DOCs.Model.Macros.ObjectModel.Wrappers
{
	/// <summary>
	/// The paths of the file attachments of a mail item's attachment list; adding and removing act
	/// on that list.
	/// </summary>
	internal sealed class FileAttachmentsWrapper : IEnumerable<string>
	{
		private readonly AttachmentCollection _attachments;

		public FileAttachmentsWrapper(AttachmentCollection attachments)
		{
			_attachments = attachments;
		}

		public void Add(string filePath)
		{
			_attachments.Add(new FileAttachment(filePath));
		}

		/// <summary>
		/// Removes the first file attachment with that path; false when there is none.
		/// </summary>
		public bool Remove(string filePath)
		{
			var attachment = _attachments.OfType<FileAttachment>().FirstOrDefault(fa => fa.FilePath == filePath);

			return attachment != null && _attachments.Remove(attachment);
		}

		public IEnumerator<string> GetEnumerator()
		{
			return _attachments.OfType<FileAttachment>().Select(fa => fa.FilePath).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
