using System.Collections.Generic;

namespace SelroLia.DOCs.Model.References.Messages
{
	/// <summary>
	/// Объект поддерживает встроенные объекты
	/// </summary>
	public interface ISupportEmbeddedObjects
	{
		/// <summary>
		/// Список встроенных объектов в объекте.
		/// </summary>
		/// <returns>Встроенный объект типа EmbeddedObject</returns>
		List<EmbeddedObject> GetObjects();

		/// <summary>
		/// Получить список всех встроенных объектов в объекте, включая встроенные объекты во вложенных объектах
		/// </summary>
		/// <returns>Встроенные объекты.</returns>
		List<EmbeddedObject> GetAllObjects();

		/// <summary>
		/// Получить признак указывающий на то, что объект класса поддерживает вложенные объекты. Иначе генерируется исключение.
		/// </summary>
		bool SupportObjectsTree { get; }
	}
}
