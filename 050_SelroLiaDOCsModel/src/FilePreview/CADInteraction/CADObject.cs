using System;

namespace SelroLia.DOCs.Model.FilePreview.CADInteraction
{
	/// <summary>
	/// Представляет объект, полученный при парсинге CAD-файла.
	/// </summary>
	[Serializable]
	public class CADObject : ICADObject
	{
		/// <summary>
		/// Получает или задаёт уникальный идентификатор.
		/// </summary>
		public UInt32 ID { get; set; }
		/// <summary>
		/// Получает или задаёт имя объекта.
		/// </summary>
		public string Name { get; set; }
		/// <summary>
		/// Получает или задаёт отображаемое имя объекта.
		/// </summary>
		public string DisplayName { get; set; }
		/// <summary>
		/// Получает или задаёт тип объекта.
		/// </summary>
		public CADObjectTypes CADType { get; set; }

		/// <summary>
		/// Возвращает уникальный идентификатор объекта.
		/// </summary>
		/// <returns>Возвращает уникальный идентификатор объекта.</returns>
		public virtual string GetSearchIdentifier()
		{
			// Falls back to the ID in hexadecimal when Name is null, empty or only whitespace, so
			// ID 255 gives "0xFF". A non-blank Name is returned as is, without trimming.
			return !string.IsNullOrWhiteSpace(Name) ? Name : string.Format("0x{0:X}", ID);
		}
		/// <summary>
		/// Предоставляет доступ для напнсания провайдера чтения объектов.
		/// </summary>
		/// <param name="visitor">Интерфейс-надстройка.</param>
		public virtual void Accept(ICadObjectVisitor visitor)
		{
		}
		/// <summary>
		/// Задает дополнительные свойства объекта разбора.
		/// </summary>
		/// <param name="sourceObject">Объект, который содержит дополнительные свойства.</param>
		public virtual void SetAdditionalProperties(object sourceObject)
		{
		}

		/// <summary>
		/// Возвращает строковое представление объекта.
		/// </summary>
		/// <returns>Возвращает строковое представление объекта.</returns>
		public sealed override string ToString()
		{
			// ToString is sealed, so subclasses change this text only by overriding
			// GetSearchIdentifier, which keeps the displayed text equal to the search key.
			return GetSearchIdentifier();
		}
	}
}
