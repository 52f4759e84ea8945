using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.Schemes.Scheme
{
	/// <summary>
	/// Соединитель двух элементов схемы, от точки одного к точке другого.
	/// </summary>
	public interface ISchemeConnector : ISchemeItem
	{
		Guid BeginItem { get; set; }

		Guid EndItem { get; set; }

		int BeginItemPointIndex { get; set; }

		int EndItemPointIndex { get; set; }

		int StrokeColor { get; set; }

		/// <summary>
		/// Dash and gap lengths of the line; empty or null for a solid line.
		/// </summary>
		List<double> StrokeDashArray { get; set; }

		ConnectorType ConnectorType { get; set; }
	}
}
