/*
 * Models a connector in the plane whose two endpoints are set after construction through
 * Initialize and then read by GetAngle to measure the connector's direction.
 */
namespace SelroLia.DOCs.Model.FilePreview.CADService
{
	using System;

	/// <summary>
	/// Represents a 2D connector.
	/// </summary>
	public sealed class Connector2D : Connector
	{
		#region constructor

		public Connector2D(string name) : base(name)
		{
		}
		public Connector2D(string name, string uniqueId) : base(name, uniqueId)
		{
		}
		public void Initialize(Point2D startNode, Point2D endNode)
		{
			StartNode = startNode;
			EndNode = endNode;
		}

		#endregion

		#region property

		public Point2D StartNode { get; set; }
		public Point2D EndNode { get; set; }

		#endregion

		#region public methods

		public double GetAngle()
		{
			if (StartNode == null || EndNode == null)
			{
				throw new ArgumentNullException("Nodes aren't setted");
			}

			double x = EndNode.X - StartNode.X;
			double y = EndNode.Y - StartNode.Y;

			// Acos of x over the length gives 0 to 180 degrees and ignores the sign of y: end
			// minus start of (1,1) and (1,-1) both give 45.
			return Math.Acos(x / (Math.Sqrt(x * x + y * y))) * 180 / Math.PI;
		}

		#endregion
	}
}
