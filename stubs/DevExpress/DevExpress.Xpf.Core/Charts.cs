// Compile-only stand-in for DevExpress.Xpf.Charts: the stacked spline area series and its points.
using System.Collections.ObjectModel;
using System.Windows;

namespace DevExpress.Xpf.Charts
{
	public enum ScaleType
	{
		Auto,
		Qualitative,
		Numerical,
		DateTime
	}

	public class SeriesPoint : DependencyObject
	{
		public string Argument { get; set; }

		public double Value { get; set; }

		public object ToolTipHint { get; set; }
	}

	public abstract class Series : FrameworkElement
	{
		public string DisplayName { get; set; }

		public string LegendTextPattern { get; set; }

		public ScaleType ArgumentScaleType { get; set; }

		public ObservableCollection<SeriesPoint> Points { get; } = new ObservableCollection<SeriesPoint>();
	}

	/// <summary>
	/// Draws nothing here, unlike DevExpress, which renders the points as stacked spline areas.
	/// </summary>
	public class SplineAreaStackedSeries2D : Series
	{
	}
}
