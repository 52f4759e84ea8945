/*
 * Converts values between the framework-neutral drawing types and WPF's: points, sizes,
 * rectangles, colours, transforms, geometry combine modes and formatted text. Most conversions
 * copy fields one to one. Transforms map only the four kinds both sides share, and anything else
 * becomes null. Text is built from its style, with brushes taken from the given
 * DrawingDictionaries so text shares their cache.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using SelroLia.DOCs.IoC.Infrastructure.Enums.UI;
using SelroLia.DOCs.UI.Utils.Common.UIFramework;
using SelroLia.DOCs.UI.Utils.Common.UIFramework.Enums;
using CommonTransform = SelroLia.DOCs.UI.Utils.Common.UIFramework.Transformations.Transform;
using CommonRotateTransform = SelroLia.DOCs.UI.Utils.Common.UIFramework.Transformations.RotateTransform;
using CommonScaleTransform = SelroLia.DOCs.UI.Utils.Common.UIFramework.Transformations.ScaleTransform;
using CommonSkewTransform = SelroLia.DOCs.UI.Utils.Common.UIFramework.Transformations.SkewTransform;
using CommonTranslateTransform = SelroLia.DOCs.UI.Utils.Common.UIFramework.Transformations.TranslateTransform;
using CommonPoint = SelroLia.DOCs.IoC.Infrastructure.Structs.UI.Point;
using CommonRectangle = SelroLia.DOCs.IoC.Infrastructure.Structs.UI.Rectangle;
using CommonSize = SelroLia.DOCs.IoC.Infrastructure.Structs.UI.Size;

namespace SelroLia.DOCs.UI.Utils.UIFramework
{
	/// <summary>
	/// Conversions between the framework-neutral drawing types (078, 049) and WPF's.
	/// </summary>
	public static class WpfConversions
	{
		/// <summary>
		/// Point and size conversions copy the coordinates unchanged.
		/// </summary>
		public static CommonPoint ToCommonPoint(this Point point) => new CommonPoint(point.X, point.Y);

		public static Point ToWindowsPoint(this CommonPoint point) => new Point(point.X, point.Y);

		public static CommonSize ToCommonSize(this Size size) => new CommonSize(size.Width, size.Height);

		public static Size ToWindowsSize(this CommonSize size) => new Size(size.Width, size.Height);

		/// <summary>
		/// An empty Rect (infinite position, no size) becomes an empty rectangle.
		/// </summary>
		public static CommonRectangle ToCommonRectangle(this Rect rect) =>
			rect.IsEmpty ? CommonRectangle.Empty : new CommonRectangle(rect.X, rect.Y, rect.Width, rect.Height);

		/// <summary>
		/// WPF's Rect constructor throws for a negative width or height.
		/// </summary>
		public static Rect ToWindowsRect(this CommonRectangle rectangle) => new Rect(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);

		/// <summary>
		/// Channels are copied unchanged: #80FF0000 becomes half-transparent red.
		/// </summary>
		public static Color ToWindowsColor(this ArgbColor color) => Color.FromArgb(color.A, color.R, color.G, color.B);

		/// <summary>
		/// Only rotation, scaling, skew and translation map across; any other WPF transform (and
		/// null) gives null.
		/// </summary>
		public static CommonTransform ToCommonTransform(this Transform transform)
		{
			// A null transform matches no case and so falls through to null.
			switch (transform)
			{
				case RotateTransform rotate:
					return new CommonRotateTransform(rotate.Angle, rotate.CenterX, rotate.CenterY);
				// The scale's centre is dropped, so ScaleTransform(2, 3, 50, 50) becomes a scale
				// by 2 and 3 about the origin.
				case ScaleTransform scale:
					return new CommonScaleTransform(scale.ScaleX, scale.ScaleY);
				// The skew's centre is dropped in the same way.
				case SkewTransform skew:
					return new CommonSkewTransform(skew.AngleX, skew.AngleY);
				case TranslateTransform translate:
					return new CommonTranslateTransform(translate.X, translate.Y);
				default:
					return null;
			}
		}

		/// <summary>
		/// The result is null for an unknown kind or for null; DrawingContextAdapter pushes the
		/// identity in that case.
		/// </summary>
		public static Transform ToWindowsTransform(this CommonTransform transform)
		{
			switch (transform)
			{
				case CommonRotateTransform rotate:
					return new RotateTransform(rotate.Angle, rotate.CenterX, rotate.CenterY);
				case CommonScaleTransform scale:
					return new ScaleTransform(scale.ScaleX, scale.ScaleY);
				case CommonSkewTransform skew:
					return new SkewTransform(skew.AngleX, skew.AngleY);
				case CommonTranslateTransform translate:
					return new TranslateTransform(translate.X, translate.Y);
				default:
					return null;
			}
		}

		public static System.Windows.Media.GeometryCombineMode ToWindowsCombineMode(this Common.UIFramework.Enums.GeometryCombineMode mode)
		{
			switch (mode)
			{
				case Common.UIFramework.Enums.GeometryCombineMode.Intersect:
					return System.Windows.Media.GeometryCombineMode.Intersect;
				case Common.UIFramework.Enums.GeometryCombineMode.Xor:
					return System.Windows.Media.GeometryCombineMode.Xor;
				case Common.UIFramework.Enums.GeometryCombineMode.Exclude:
					return System.Windows.Media.GeometryCombineMode.Exclude;
				// Union, and any other value, map to union.
				default:
					return System.Windows.Media.GeometryCombineMode.Union;
			}
		}

		/// <summary>
		/// The text laid out in its style (font family, size, style, weight, decorations, brush).
		/// </summary>
		public static FormattedText ToWindowsFormattedText(this CommonFormattedText text, DrawingDictionaries dictionaries)
		{
			var style = text.Typeface;
			// Italic and Oblique are carried over; any other value gives a normal style.
			var fontStyle = style.FontStyle == IoC.Infrastructure.Enums.UI.FontStyles.Italic ? System.Windows.FontStyles.Italic
				: style.FontStyle == IoC.Infrastructure.Enums.UI.FontStyles.Oblique ? System.Windows.FontStyles.Oblique
				: System.Windows.FontStyles.Normal;
			// The weight is an OpenType value, e.g. 700 for bold; WPF accepts 1 to 999. The
			// stretch is always normal.
			var typeface = new Typeface(new FontFamily(style.FontFamily), fontStyle,
				System.Windows.FontWeight.FromOpenTypeWeight((int)style.FontWeight), FontStretches.Normal);

			// Null text becomes the empty string and a null culture becomes the current one; the
			// flow is always left to right and pixels per dip is 1.0.
			var result = new FormattedText(text.Text ?? string.Empty, style.CultureInfo ?? CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight,
				typeface, style.FontSize, dictionaries.GetBrush(style.FontBrush), 1.0);

			// Each flag is tested on its own, so Underline together with Strikethrough gives both
			// lines.
			var decorations = new TextDecorationCollection();
			if (style.TextDecorations.HasFlag(IoC.Infrastructure.Enums.UI.TextDecorations.Underline))
				decorations.Add(System.Windows.TextDecorations.Underline);
			if (style.TextDecorations.HasFlag(IoC.Infrastructure.Enums.UI.TextDecorations.Strikethrough))
				decorations.Add(System.Windows.TextDecorations.Strikethrough);
			if (style.TextDecorations.HasFlag(IoC.Infrastructure.Enums.UI.TextDecorations.OverLine))
				decorations.Add(System.Windows.TextDecorations.OverLine);
			if (style.TextDecorations.HasFlag(IoC.Infrastructure.Enums.UI.TextDecorations.Baseline))
				decorations.Add(System.Windows.TextDecorations.Baseline);
			// Decorations are only set when at least one flag is present.
			if (decorations.Count > 0)
				result.SetTextDecorations(decorations);

			return result;
		}
	}
}
