namespace SelroLia.DOCs.UI.Utils.Common.UIFramework.Transformations
{
	/// <summary>
	/// Framework-neutral 2D transform of a drawing; each UI framework's adapter maps the kinds below
	/// to its own.
	/// </summary>
	public abstract class Transform
	{
	}

	/// <summary>
	/// Rotation by Angle degrees about (CenterX, CenterY).
	/// </summary>
	public class RotateTransform : Transform
	{
		public RotateTransform(double angle, double centerX = 0, double centerY = 0)
		{
			Angle = angle;
			CenterX = centerX;
			CenterY = centerY;
		}

		public double Angle { get; }

		public double CenterX { get; }

		public double CenterY { get; }
	}

	/// <summary>
	/// Scaling by ScaleX and ScaleY.
	/// </summary>
	public class ScaleTransform : Transform
	{
		public ScaleTransform(double scaleX, double scaleY)
		{
			ScaleX = scaleX;
			ScaleY = scaleY;
		}

		public double ScaleX { get; }

		public double ScaleY { get; }
	}

	/// <summary>
	/// Skew by AngleX and AngleY degrees.
	/// </summary>
	public class SkewTransform : Transform
	{
		public SkewTransform(double angleX, double angleY)
		{
			AngleX = angleX;
			AngleY = angleY;
		}

		public double AngleX { get; }

		public double AngleY { get; }
	}

	/// <summary>
	/// Shift by X and Y.
	/// </summary>
	public class TranslateTransform : Transform
	{
		public TranslateTransform(double x, double y)
		{
			X = x;
			Y = y;
		}

		public double X { get; }

		public double Y { get; }
	}
}
