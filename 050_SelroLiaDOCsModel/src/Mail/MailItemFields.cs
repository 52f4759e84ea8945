/*
 * Static catalogue of the fields that mail searches can use. Each field pairs a field name, title,
 * parameter type and nullable flag with a private getter that reads one value from a MailItem as
 * object. Every getter here returns true. Guid, GlobalId and Id use the SystemMailFields
 * constructor, which takes no nullable flag. Owner, Category, From and To use subclasses that
 * supply their own operator lists or parsing. MailMessageFields derives from this class to add
 * fields that only messages have.
 */
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Mail
{
	/// <summary>
	/// Список полей почтового элемента.
	/// </summary>
    public abstract class MailItemFields
	{
		/// <summary>
		/// The collection is passed through unchanged. Category operators such as
		/// IsOneOfMailCategoryOperator return false unless the first operand is a
		/// MailCategoryCollection.
		/// </summary>
		private static bool TryGetCategory( MailItem item, out object value )
		{
			value = item.Categories;
			return true;
		}
		private static bool TryGetGuid( MailItem item, out object value )
		{
			value = item.Guid;
			return true;
		}
		private static bool TryGetGlobalId( MailItem item, out object value )
		{
			value = item.GlobalId;
			return true;
		}
		private static bool TryGetId( MailItem item, out object value )
		{
			value = item.Id;
			return true;
		}

		private static bool TryGetFrom( MailItem item, out object value )
		{
			value = item.From;
			return true;
		}

		/// <summary>
		/// The owner is read through the item's account, not from the item itself. IsOwnerOperator
		/// then matches a User by SystemFields.Id.
		/// </summary>
		private static bool TryGetOwner( MailItem item, out object value )
		{
			value = item.Account.Owner;
			return true;
		}

		/// <summary>
		/// Yields a boxed DateTime when set and null otherwise. The field below is declared
		/// nullable to allow for this.
		/// </summary>
		private static bool TryGetSentDate( MailItem item, out object value )
		{
			value = item.SentDate.HasValue ? (object)item.SentDate.Value : null;
			return true;
		}

		private static bool TryGetReceivedDate( MailItem item, out object value )
		{
			value = item.ReceivedDate.HasValue ? (object)item.ReceivedDate.Value : null;
			return true;
		}

		private static bool TryGetReadDate( MailItem item, out object value )
		{
			value = item.ReadDate.HasValue ? (object)item.ReadDate.Value : null;
			return true;
		}

		private static bool TryGetSubject( MailItem item, out object value )
		{
			value = item.Subject;
			return true;
		}

		/// <summary>
		/// Derived flag: an attachment count of 0 gives false, and 3 gives true, matching the
		/// Boolean parameter type.
		/// </summary>
		private static bool TryGetHasAttachments( MailItem item, out object value )
		{
			value = item.AttachmentCount > 0;
			return true;
		}

		/// <summary>
		/// The recipients are stored as their ToString text, so the NVarChar field compares them as
		/// a string.
		/// </summary>
		private static bool TryGetTo( MailItem item, out object value )
		{
			value = item.To.ToString();
			return true;
		}

		/// <summary>
		/// Falls back to From when RealSender is null. A message with only From set therefore
		/// reports that address as the sender.
		/// </summary>
		private static bool TryGetRealSender( MailItem item, out object value )
		{
			value = item.RealSender ?? item.From;
			return true;
		}

		/// <summary>
		/// Идентификатор объекта.
		/// </summary>
		public static readonly MailField Guid =
			new MailFields.SystemMailFields( Data.Mail.MailItem.FieldNames.Guid, "Guid", ParameterType.UniqueIdentifier, TryGetGuid );
		/// <summary>
		/// Владелец письма.
		/// </summary>
		public static readonly MailField Owner =
			new OwnerMailField( Data.Mail.MailItem.FieldNames.Owner, Strings.Texts.OwnerText, ParameterType.NVarChar, false, TryGetOwner );
		/// <summary>
		/// Категория письма.
		/// </summary>
		public static readonly MailField Category =
			new CategoryMailField( Data.Mail.MailItem.FieldNames.Category, Strings.Texts.CategoryText, ParameterType.NVarChar, false, TryGetCategory );
		/// <summary>
		/// От (E-Mail)
		/// </summary>
		public static readonly MailField From =
			new FromMailField( Data.Mail.MailItem.FieldNames.From, Strings.Texts.FromText, ParameterType.NVarChar, false, TryGetFrom );
		/// <summary>
		/// Дата отправки
		/// </summary>
		public static readonly MailField SentDate =
			new MailField( Data.Mail.MailItem.FieldNames.SentDate, Strings.Texts.SentText, ParameterType.DateTime, true, TryGetSentDate );
		/// <summary>
		/// Дата получения
		/// </summary>
		public static readonly MailField ReceivedDate =
			new MailField( Data.Mail.MailItem.FieldNames.ReceivedDate, Strings.Texts.ReceivedText, ParameterType.DateTime, true, TryGetReceivedDate );
		/// <summary>
		/// Дата прочтения
		/// </summary>
		public static readonly MailField ReadDate =
			new MailField( Data.Mail.MailItem.FieldNames.ReadDate, Strings.Texts.ReadText, ParameterType.DateTime, true, TryGetReadDate );
		/// <summary>
		/// Тема
		/// </summary>
		public static readonly MailField Subject =
			new MailField( Data.Mail.MailItem.FieldNames.Subject, Strings.Texts.SubjectText, ParameterType.NVarChar, false, TryGetSubject );
		/// <summary>
		/// Вложения
		/// </summary>
		public static readonly MailField HasAttachments =
			new MailField( Data.Mail.MailItem.FieldNames.HasAttachments, Strings.Texts.AttachmentsText, ParameterType.Boolean, false, TryGetHasAttachments );
		/// <summary>
		/// Кому
		/// </summary>
		public static readonly MailField To =
			new ToMailField( Data.Mail.MailItem.FieldNames.To, Strings.Texts.ToMailFieldText, ParameterType.NVarChar, false, TryGetTo );
		/// <summary>
		/// Отправитель
		/// </summary>
		public static readonly MailField RealSender =
			new MailField( Data.Mail.MailItem.FieldNames.RealSender, Strings.Texts.RealSenderText, ParameterType.NVarChar, false, TryGetRealSender );
		/// <summary>
		/// Идентификатор письма в почтовом сервере.
		/// </summary>
		public static readonly MailField GlobalId =
			new MailFields.SystemMailFields( Data.Mail.MailItem.FieldNames.GlobalId, "GlobalId", ParameterType.Int, TryGetGlobalId );
		/// <summary>
		/// Идентификатор письма в базе данных.
		/// </summary>
		public static readonly MailField Id =
			new MailFields.SystemMailFields( Data.Mail.MailItem.FieldNames.Id, "Id", ParameterType.Int, TryGetId );
	}
}
