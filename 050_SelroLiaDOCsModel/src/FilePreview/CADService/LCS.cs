/*
 * A local coordinate system defined by an origin and three points. Each axis is the vector from
 * the origin to its point and is held as a column of a lazily built 3x3 matrix. GetAngle uses that
 * matrix to measure how far one axis leans from a base axis.
 */
namespace SelroLia.DOCs.Model.FilePreview.CADService
{
	using System;

	/// <summary>
	/// Represents a local coordinate system.
	/// </summary>
	public sealed class LCS : ModelObject
	{
		double[,] _matrix;

		#region constructor

		public LCS(string name) : base(name)
		{
		}

		public LCS(string name, string uniqueId) : base(name, uniqueId)
		{
		}

		public void Initialize(Point3D origin, Point3D pointX, Point3D pointY, Point3D pointZ)
		{
			Origin = origin;
			PointX = pointX;
			PointY = pointY;
			PointZ = pointZ;
		}

		#endregion

		#region property

		public Point3D Origin { get; set; }
		public Point3D PointX { get; set; }
		public Point3D PointY { get; set; }
		public Point3D PointZ { get; set; }
		/// <summary>
		/// Built on the first read and then reused, so all four points must be set before it is
		/// first used.
		/// </summary>
		private double[,] Matrix
		{
			get 
			{
				if (_matrix == null)
				{
					_matrix = new double[3, 3] {
						{PointX.X - Origin.X, PointY.X - Origin.X, PointZ.X - Origin.X },
						{PointX.Y - Origin.Y, PointY.Y - Origin.Y, PointZ.Y - Origin.Y },
						{PointX.Z - Origin.Z, PointY.Z - Origin.Z, PointZ.Z - Origin.Z }
					};
				}
				return _matrix; 
			}
		}

		#endregion

		#region internal method

		internal double GetAngle(Direction lcsAxisDirection, Direction baseAxisDirection)
		{
			var normalizedDirectionVector = new double[3];
			double baseAxisComponentLength = 0;
			double fullLength = 0;
			for (int i = 0; i < 3; i++)
			{
				normalizedDirectionVector[i] = Matrix[i, (int)lcsAxisDirection];
				fullLength += normalizedDirectionVector[i] * normalizedDirectionVector[i];
				if (i == (int)baseAxisDirection)
				{
					baseAxisComponentLength = normalizedDirectionVector[i];
				}
			}

			// The cosine is the base-axis component divided by the axis length; for example, axis
			// (1, 1, 0) measured against X gives acos(1/√2) = 45°.
			double angle = Math.Acos(baseAxisComponentLength / Math.Sqrt(fullLength));

			return angle * 180 / Math.PI;
		}

		#endregion
	}
}
