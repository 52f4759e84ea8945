/*
 * Display settings for one point: a fixed Guid key, mutable label text and an optional color.
 */
using System;
using System.Windows.Media;

namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types.Formulas
{
	public class PointViewParameters
	{
		public PointViewParameters(Guid id)
		{
			Id = id;
		}

		public Guid Id { get; }

		public string LabelText { get; set; }
		public Color? Color { get; set; }
	}
}
