using System;

namespace SelroLia.DOCs.Model.References.Events
{
	/// <summary>
	/// Класс, представляющий особенное событие Parameter Group (например, Checkout, CreateNewVersion и т. д.)
	/// </summary>
	public class SpecialReferenceEvent : ParameterGroupEvent
	{
		/// <summary>
		/// Создает новый экземпляр события с указанным идентификатором и именем.
		/// </summary>
		/// <param name="id">Уникальный идентификатор события.</param>
		/// <param name="name">Имя события.</param>
		public SpecialReferenceEvent(Guid id, string name) : base(CreateId(id), name, id)
        {
		}

		/// <summary>
		/// Derives a zero or negative int id from the guid hash. Equal guids always give the same
		/// id.
		/// </summary>
		private static int CreateId(Guid guid)
        {
			return Math.Abs(guid.GetHashCode()) * -1;
        }
	}
}
