using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data.Mail
{
	// <summary>
	// Интерфейс для объектов почты и задач с категориями
	// </summary>
	public interface IMailItemCategories
	{
		/// <summary>
		/// Key identifies the item whose categories are read or written.
		/// </summary>
		GuidKey Key { get; set; }

		MailCategoryCollection Categories { get; set; }
	}
}
