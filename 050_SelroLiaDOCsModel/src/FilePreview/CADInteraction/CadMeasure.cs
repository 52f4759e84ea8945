using System;

namespace SelroLia.DOCs.Model.FilePreview.CADInteraction
{
	/// <summary>
	/// Представляет параметры измерения.
	/// </summary>
	[Serializable]
	public class CadMeasure : CADDim
	{
		/// <summary>
		/// Обозначает единицу измерения.
		/// </summary>
		public string Unit { get; set; }

		/// <summary>
		/// Обозначает то, что необходимо выводить полный текст размера.
		/// </summary>
		public bool ShowFullText { get; set; }
	}
}
