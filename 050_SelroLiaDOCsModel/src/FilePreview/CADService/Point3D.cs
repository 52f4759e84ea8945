namespace SelroLia.DOCs.Model.FilePreview.CADService
{
	/// <summary>
	/// Represents a point in three-dimensional space with coordinates X, Y, and Z.
	/// </summary>
	public class Point3D : Point2D
	{
		/// <summary>
		/// Defaults to the origin. Being a Point2D, a Point3D can be passed wherever a 2D point is
		/// expected.
		/// </summary>
		public Point3D() : this (0, 0, 0)
		{
		}

		public Point3D(double x, double y, double z) : base(x, y)
		{
			Z = z;
		}

		public double Z { get; set; }
	}
}
