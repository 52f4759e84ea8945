using System;

namespace SelroLia.DOCs.Model.FilePreview.CADInteraction
{
	/// <summary>
	/// Представляет параметры размерности.
	/// </summary>
	[Serializable]
	public class CADDim : CADObject
	{
		/// <summary>
		/// Базовое значение размера в пространстве модели.
		/// </summary>
		public double Nominal;
		/// <summary>
		/// Верхнее значение допуска.
		/// </summary>
		public double DevHigh;
		/// <summary>
		/// Нижнее значение допуска.
		/// </summary>
		public double DevLow;
		/// <summary>
		/// Обозначение допуска.
		/// </summary>
		public string Tolerance;
		/// <summary>
		/// Базовое значение размера в краткой нотации.
		/// </summary>
		public string TextValue;

		/// <summary>
		/// Предоставляет доступ для напнсания провайдера чтения объектов.
		/// </summary>
		/// <param name="visitor">Интерфейс-надстройка.</param>
		public override void Accept(ICadObjectVisitor visitor)
		{
			// The overload is chosen at compile time by the static type CADDim. CadMeasure
			// inherits this override, so it reaches the CADDim overload. A null visitor throws
			// NullReferenceException.
			visitor.Visit(this);
		}
	}
}
