using System;

namespace SelroLia.DOCs.Model.FilePreview.CADInteraction
{
	/// <summary>
	/// Представляет параметры площади.
	/// </summary>
	[Serializable]
	public class CADArea : CADObject
	{
		/// <summary>
		/// Площадь области.
		/// </summary>
		public double Area;

		/// <summary>
		/// Периметр области.
		/// </summary>
		public double Perimeter;
	}
}
