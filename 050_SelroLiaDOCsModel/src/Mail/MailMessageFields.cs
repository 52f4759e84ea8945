/*
 * Adds the Folder field to the mail item fields. Its getter yields a value only for MailMessage
 * items. It is a MailMessageField, so it reports no task support, and it is hidden from the
 * editor.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Mail
{
	/// <summary>
	/// Список полей <see cref="MailMessage"/>.
	/// </summary>
    public abstract class MailMessageFields : MailItemFields
    {
		private static bool TryGetFolder( MailItem item, out object value )
		{
			// For any other MailItem it returns false with a null value, unlike the base getters,
			// which always return true.
			if( !( item is MailMessage mailMessage ) )
			{
				value = null;
				return false;
			}

			// The folder is converted to text to match the field's NVarChar type.
			value = mailMessage.Folder.ToString();

			return true;
		}

		/// <summary>
		/// Папка.
		/// </summary>
		public static readonly MailField Folder =
			new MailMessageField( Data.Mail.MailMessage.FieldNames.Folder, Strings.Texts.Folder, ParameterType.NVarChar, false, TryGetFolder ) { VisibleInEditor = false };
	}
}
