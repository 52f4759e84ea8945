/*
 * Converts between this program's drawing types and the Svg library's element properties, so that
 * shapes, pens, brushes and text can be written out as SVG. Transforms convert both ways: an SVG
 * transform list becomes one common Transform, and a common Transform becomes a list holding at
 * most one entry. The pen, brush and font helpers assign SVG paint, opacity, dash and font
 * attributes directly on an existing element. ToSvgText relies on the colour, font style, weight
 * and decoration converters to build a complete text element.
 */
using System;
using System.Drawing;
using System.Linq;
using Svg;
using Svg.Transforms;
using SelroLia.DOCs.IoC.Infrastructure.Enums.UI;
using SelroLia.DOCs.UI.Utils.Common.UIFramework;
using SelroLia.DOCs.UI.Utils.Common.UIFramework.Enums;
using SelroLia.DOCs.UI.Utils.Common.UIFramework.Transformations;

namespace SelroLia.DOCs.UI.Utils.Common.SvgDrawing
{
	#region Class : SvgDrawingExtensions

	internal static class SvgDrawingExtensions
	{
		#region Methods

		public static Transform ToCommonTransform(this SvgTransformCollection transform)
		{
			// An empty list yields null, so callers must treat null as "no transform".
			if (transform.Count != 0)
			{
				if (transform.Count == 1)
				{
					// Each SVG transform kind maps to the common type with the same parameters;
					// rotation keeps its centre point.
					switch (transform.First())
					{
						case SvgRotate rotate:
							return new RotateTransform(rotate.Angle, rotate.CenterX, rotate.CenterY);
						case SvgScale scale:
							return new ScaleTransform(scale.X, scale.Y);
						case SvgSkew skew:
							return new SkewTransform(skew.AngleX, skew.AngleY);
						case SvgTranslate translate:
							return new TranslateTransform(translate.X, translate.Y);
						default:
							throw new NotImplementedException();
					}
				}
				else
				{
					throw new NotImplementedException();
				}
			}
			else
			{
				return null;
			}
		}

		public static SvgTransformCollection ToSvgTransform(this Transform transform)
		{
			// A null transform or an unmatched type matches no case, so the result is an empty
			// collection rather than null.
			SvgTransformCollection result = new SvgTransformCollection();

			switch (transform)
			{
				case RotateTransform rotate:
					// The double values are narrowed to float because the SVG types store single
					// precision.
					result.Add(new SvgRotate((float)rotate.Angle, (float)rotate.CenterX, (float)rotate.CenterY));
					break;
				case ScaleTransform scale:
					result.Add(new SvgScale((float)scale.ScaleX, (float)scale.ScaleY));
					break;
				case SkewTransform skew:
					result.Add(new SvgSkew((float)skew.AngleX, (float)skew.AngleY));
					break;
				case TranslateTransform translate:
					result.Add(new SvgTranslate((float)translate.X, (float)translate.Y));
					break;
			}

			return result;
		}

		public static void SetBrush(this SvgElement element, CommonBrush brush)
		{
			// A null brush turns the fill off with SvgPaintServer.None rather than leaving it
			// unset.
			if (brush != null)
			{
				element.Fill = brush.Color.ToSvgColor();
				element.FillOpacity = (float)brush.Opacity;
			}
			else
			{
				element.Fill = SvgPaintServer.None;
			}
		}

		public static void SetStroke(this SvgElement element, CommonPen pen)
		{
			if (pen != null)
			{
				element.Stroke = pen.Brush.Color.ToSvgColor();
				element.StrokeOpacity = (float)pen.Brush.Opacity;
				element.StrokeWidth = (float)pen.Thickness;

				// Dash values are in user units. For LongDash, {4,4} with offset 2 gives 4 on and
				// 4 off, but the pattern starts 2 units in, so the first dash is only 2 long. Any
				// other LineStyle leaves the element's dash array and offset as they were.
				switch (pen.LineStyle)
				{
					case LineStyle.Dots:
						element.StrokeDashArray = new SvgUnitCollection { 0, 2 };
						element.StrokeDashOffset = 0;
						break;
					case LineStyle.LongDash:
						element.StrokeDashArray = new SvgUnitCollection { 4, 4 };
						element.StrokeDashOffset = 2;
						break;
					case LineStyle.ShortDash:
						element.StrokeDashArray = new SvgUnitCollection { 2, 2 };
						element.StrokeDashOffset = 1;
						break;
				}
			}
			else
			{
				// A null pen sets the stroke to NotSet, which differs from the None used for a
				// null brush.
				element.Stroke = SvgPaintServer.NotSet;
			}
		}

		/// <summary>
		/// Each channel is cast to int before Color.FromArgb, which accepts only 0 to 255 per
		/// channel.
		/// </summary>
		public static SvgColourServer ToSvgColor(this ArgbColor color) =>
			new SvgColourServer(Color.FromArgb((int)color.A, (int)color.R, (int)color.G, (int)color.B));

		public static SvgFontStyle ToSvgFontStyle(this FontStyles fontStyle)
		{
			switch (fontStyle)
			{
				case FontStyles.Italic:
					return SvgFontStyle.Italic;
				case FontStyles.Oblique:
					return SvgFontStyle.Oblique;
				default:
					return SvgFontStyle.Normal;
			}
		}

		public static SvgFontWeight ToSvgFontWeight(this FontWeight fontWeight)
		{
			switch (fontWeight)
			{
				// Weights map to CSS numeric steps. Light and SemiLight share 300, Black and
				// ExtraBlack share 900, and any unlisted value falls back to Normal.
				case FontWeight.Thin:
					return SvgFontWeight.W100;
				case FontWeight.ExtraLight:
					return SvgFontWeight.W200;
				case FontWeight.Light:
				case FontWeight.SemiLight:
					return SvgFontWeight.W300;
				case FontWeight.Normal:
					return SvgFontWeight.W400;
				case FontWeight.Medium:
					return SvgFontWeight.W500;
				case FontWeight.SemiBold:
					return SvgFontWeight.W600;
				case FontWeight.Bold:
					return SvgFontWeight.W700;
				case FontWeight.ExtraBold:
					return SvgFontWeight.W800;
				case FontWeight.Black:
				case FontWeight.ExtraBlack:
					return SvgFontWeight.W900;
				default:
					return SvgFontWeight.Normal;
			}
		}

		public static SvgTextDecoration ToSvgTextDecoration(this TextDecorations textDecorations)
		{
			switch (textDecorations)
			{
				case TextDecorations.None:
					return SvgTextDecoration.None;
				case TextDecorations.Underline:
					return SvgTextDecoration.Underline;
				case TextDecorations.Strikethrough:
					return SvgTextDecoration.LineThrough;
				case TextDecorations.OverLine:
					return SvgTextDecoration.Overline;
				// Baseline has no SVG counterpart, so it maps to None, as does any unlisted value.
				case TextDecorations.Baseline:
					return SvgTextDecoration.None;
				default:
					return SvgTextDecoration.None;
			}
		}

		public static SvgText ToSvgText(this CommonFormattedText formattedText)
		{
			SvgText text = new SvgText(formattedText.Text)
			{
				FontFamily = formattedText.Typeface.FontFamily,
				FontSize = new SvgUnit(SvgUnitType.Pixel, (float)formattedText.Typeface.FontSize),
				FontStyle = formattedText.Typeface.FontStyle.ToSvgFontStyle(),
				FontWeight = formattedText.Typeface.FontWeight.ToSvgFontWeight(),
				TextDecoration = formattedText.Typeface.TextDecorations.ToSvgTextDecoration(),
				Fill = formattedText.Typeface.FontBrush.Color.ToSvgColor(),
				FillOpacity = (float)formattedText.Typeface.FontBrush.Opacity,
				TextAnchor = SvgTextAnchor.Start,
			};

			// Shifting the first line down by one font size makes the element's y mark the top of
			// the text rather than its baseline. For example, a 12px font places the baseline 12px
			// below y.
			text.Dy.Add(text.FontSize);

			return text;
		}

		#endregion
	}

	#endregion
}
