namespace SelroLia.DOCs.Model.Schemes.Scheme
{
	/// <summary>
	/// Точка на схеме.
	/// </summary>
	public struct Point
	{
		public Point(double x, double y)
		{
			X = x;
			Y = y;
		}

		public double X { get; }

		public double Y { get; }
	}
}
