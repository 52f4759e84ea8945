// Structures of the view-model interfaces (namespace SelroLia.DOCs.IoC.Infrastructure.Structs.*),
// which the first commit does not hold: written from the interfaces that use them.

namespace SelroLia.DOCs.IoC.Infrastructure.Structs.UI
{
	/// <summary>
	/// A point on the screen or in a control.
	/// </summary>
	public struct Point
	{
		public static readonly Point Empty = new Point();

		public Point(double x, double y)
		{
			X = x;
			Y = y;
		}

		public double X { get; set; }

		public double Y { get; set; }
	}
}

namespace SelroLia.DOCs.IoC.Infrastructure.Structs.Commands
{
	/// <summary>
	/// Key of a command in a toolbar's command manager.
	/// </summary>
	public struct CommandKey
	{
	}
}
