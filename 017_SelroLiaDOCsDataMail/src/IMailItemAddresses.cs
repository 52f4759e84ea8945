using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data.Mail
{
	// <summary>
	// Интерфейс для объектов почты и задач с адресами
	// </summary>
	public interface IMailItemAddresses
	{
		/// <summary>
		/// Key identifies the item whose addresses are read or written.
		/// </summary>
		GuidKey Key { get; set; }

		MailAddressCollection Addresses { get; set; }
	}
}
