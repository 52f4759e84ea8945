namespace SelroLia.DOCs.IoC.Infrastructure.Enums.References
{
	/// <summary>
	/// Как будут отображаться места под вложенные объекты ссылки.
	/// (1, 2, 3)
	/// 1 - Просто список объектов
	/// 2 - Объект
	/// 3 - Иерархия
	/// </summary>
	public enum ReferenceRepresentationType
	{
		/// <summary>
		/// AllObjects is zero, so default(ReferenceRepresentationType) is AllObjects.
		/// </summary>
		AllObjects = 0,
		Object = 1,
		Catalog = 2,
	}
}
