using System;

namespace SelroLia.DOCs.Model.Schemes.Scheme
{
	/// <summary>
	/// Элемент схемы (фигура или соединитель), связанный с объектом справочника, который он изображает.
	/// </summary>
	public interface ISchemeItem
	{
		Guid Guid { get; }

		/// <summary>
		/// The reference object the item stands for.
		/// </summary>
		Guid MappedReferenceObject { get; set; }

		void Delete();
	}
}
