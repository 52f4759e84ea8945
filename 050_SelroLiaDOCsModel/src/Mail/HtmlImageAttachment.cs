namespace SelroLia.DOCs.Model.Mail
{
	/// <summary>
	/// An image shown inside an HTML body, named by its content id. It is not counted among the
	/// attachments the user sees.
	/// </summary>
	public class HtmlImageAttachment : FileAttachment
	{
		/// <summary>
		/// The extended type the mail server and exchange give inline images.
		/// </summary>
		internal const string ExtendedTypeName = "HtmlImageAttachment";

		internal HtmlImageAttachment(Data.Mail.FileAttachment attachmentData)
			: base(attachmentData, false)
		{
		}

		internal HtmlImageAttachment(Data.Mail.FileAttachment attachmentData, bool isLocal)
			: base(attachmentData, isLocal)
		{
		}

		/// <summary>
		/// The content id the body refers to the image by.
		/// </summary>
		public string ContentId => Name;

		internal override Data.Mail.Attachment ToServerAttachment()
		{
			var attachment = new Data.Mail.FileAttachment
			{
				Key = new Data.PrimaryKey { Id = Id },
				FileName = Name,
				Size = Size,
				ExtendedType = ExtendedTypeName,
			};

			return attachment;
		}
	}
}
