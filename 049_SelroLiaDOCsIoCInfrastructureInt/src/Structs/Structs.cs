// Structures of the view-model interfaces (namespace SelroLia.DOCs.IoC.Infrastructure.Structs.*),
// written from the interfaces that use them.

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

namespace SelroLia.DOCs.IoC.Infrastructure.Structs.UI
{
	/// <summary>
	/// A width and a height.
	/// </summary>
	public struct Size
	{
		public static readonly Size Empty = new Size();

		public Size(double width, double height)
		{
			Width = width;
			Height = height;
		}

		public double Width { get; set; }

		public double Height { get; set; }
	}

	/// <summary>
	/// A rectangle: its top-left corner (X, Y) and its size.
	/// </summary>
	public struct Rectangle
	{
		public static readonly Rectangle Empty = new Rectangle();

		public Rectangle(double x, double y, double width, double height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public double X { get; set; }

		public double Y { get; set; }

		public double Width { get; set; }

		public double Height { get; set; }
	}
}
