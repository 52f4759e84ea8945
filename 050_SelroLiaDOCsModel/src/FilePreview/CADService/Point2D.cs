namespace SelroLia.DOCs.Model.FilePreview.CADService
{
	/// <summary>
	/// Represents a point on a plane with coordinates X and Y.
	/// </summary>
	public class Point2D
	{
		/// <summary>
		/// A default point lies at the origin.
		/// </summary>
		public Point2D() : this(0, 0)
		{
		}

		public Point2D(double x, double y)
		{
			X = x;
			Y = y;
		}

		public double X { get; set; }
		public double Y { get; set; }
	}
}
