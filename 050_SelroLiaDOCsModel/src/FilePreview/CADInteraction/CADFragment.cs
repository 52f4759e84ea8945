using System;

namespace SelroLia.DOCs.Model.FilePreview.CADInteraction
{
	/// <summary>
	/// Представляет фрагмент.
	/// </summary>
	[Serializable]
	public class CADFragment : CADObject
	{
		/// <summary>
		/// Глобальный идентификатор фрагмента.
		/// </summary>
		public Guid GUID;

		/// <summary>
		/// Предоставляет доступ для напнсания провайдера чтения объектов.
		/// </summary>
		/// <param name="visitor">Интерфейс-надстройка.</param>
		public override void Accept(ICadObjectVisitor visitor)
		{
			// The object is passed as CADFragment, so the visitor's fragment overload is chosen. A
			// null visitor throws NullReferenceException.
			visitor.Visit(this);
		}
	}
}
