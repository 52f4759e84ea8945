using System;

namespace SelroLia.DOCs.Model.Schemes.Scheme
{
	/// <summary>
	/// Фигура схемы.
	/// </summary>
	public interface ISchemeShape : ISchemeItem
	{
		/// <summary>
		/// The kind of figure (its description object), e.g. an ellipse.
		/// </summary>
		Guid ShapeDescription { get; set; }

		Point Position { get; set; }

		double Width { get; set; }

		double Height { get; set; }

		string Content { get; set; }
	}
}
