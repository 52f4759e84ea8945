using System.Collections.Generic;
using System.Windows.Media;
using SelroLia.DOCs.UI.Utils.Common.UIFramework;
using SelroLia.DOCs.UI.Utils.Common.UIFramework.Enums;

namespace SelroLia.DOCs.UI.Utils.UIFramework
{
	/// <summary>
	/// The WPF brushes and pens made for the framework-neutral ones, kept so that equal brushes and
	/// pens of one drawing share one frozen WPF object.
	/// </summary>
	public class DrawingDictionaries
	{
		private readonly Dictionary<CommonBrush, Brush> _brushes = new Dictionary<CommonBrush, Brush>();
		private readonly Dictionary<CommonPen, Pen> _pens = new Dictionary<CommonPen, Pen>();

		/// <summary>
		/// Null for a null brush (nothing is filled).
		/// </summary>
		public Brush GetBrush(CommonBrush brush)
		{
			if (brush == null)
				return null;

			if (!_brushes.TryGetValue(brush, out var result))
			{
				result = new SolidColorBrush(brush.Color.ToWindowsColor()) { Opacity = brush.Opacity };
				result.Freeze();
				_brushes.Add((CommonBrush)brush.Clone(), result);
			}

			return result;
		}

		/// <summary>
		/// Null for a null pen (no outline).
		/// </summary>
		public Pen GetPen(CommonPen pen)
		{
			if (pen == null)
				return null;

			if (!_pens.TryGetValue(pen, out var result))
			{
				result = new Pen(GetBrush(pen.Brush), pen.Thickness);
				switch (pen.LineStyle)
				{
					case LineStyle.Dots:
						result.DashStyle = DashStyles.Dot;
						break;
					case LineStyle.LongDash:
						result.DashStyle = DashStyles.Dash;
						break;
					case LineStyle.ShortDash:
						result.DashStyle = new DashStyle(new double[] { 2, 2 }, 1);
						break;
				}

				result.Freeze();
				_pens.Add((CommonPen)pen.Clone(), result);
			}

			return result;
		}
	}
}
