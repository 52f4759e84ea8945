/*
 * Lets framework-neutral drawing code draw into a WPF DrawingContext. Each call converts its
 * arguments with WpfConversions, and brushes and pens are looked up in one DrawingDictionaries.
 * That cache is also handed to every drawing group created here, so equal brushes and pens become
 * one frozen WPF object across nested drawings. Geometries are made and combined as
 * GeometryAdapter objects. Each Push call must be balanced by Pop, and Dispose closes the context
 * so the content drawn reaches its drawing group.
 */
using System.Windows;
using System.Windows.Media;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.Icons;
using SelroLia.DOCs.UI.Utils.Adapters.UI;
using SelroLia.DOCs.UI.Utils.Common.UIFramework;
using SelroLia.DOCs.UI.Utils.Common.UIFramework.Interfaces;
using CommonGeometryCombineMode = SelroLia.DOCs.UI.Utils.Common.UIFramework.Enums.GeometryCombineMode;
using CommonPoint = SelroLia.DOCs.IoC.Infrastructure.Structs.UI.Point;
using CommonRectangle = SelroLia.DOCs.IoC.Infrastructure.Structs.UI.Rectangle;
using CommonSize = SelroLia.DOCs.IoC.Infrastructure.Structs.UI.Size;
using CommonTransform = SelroLia.DOCs.UI.Utils.Common.UIFramework.Transformations.Transform;

namespace SelroLia.DOCs.UI.Utils.UIFramework
{
	/// <summary>
	/// A WPF drawing context (a drawing group opened by DrawingGroupAdapter.Open) as a
	/// framework-neutral one; Dispose closes it, which completes the group's content.
	/// </summary>
	public class DrawingContextAdapter : IDrawingContext
	{
		/// <summary>
		/// Every draw, push and pop goes to this context; after Dispose closes it, it is no longer
		/// usable.
		/// </summary>
		private readonly DrawingContext _context;
		/// <summary>
		/// Shared with the drawing groups made by CreateDrawingGroup and used for the brushes of
		/// text.
		/// </summary>
		private readonly DrawingDictionaries _dictionaries;

		public DrawingContextAdapter(DrawingContext context, DrawingDictionaries dictionaries)
		{
			_context = context;
			_dictionaries = dictionaries;
		}

		public object Adaptee => _context;

		public string FrameWorkName => "WPF";

		/// <summary>
		/// The new group gets the same dictionaries, so it reuses brushes and pens already
		/// converted.
		/// </summary>
		public IDrawingGroup CreateDrawingGroup() => new DrawingGroupAdapter(new DrawingGroup(), _dictionaries);

		/// <summary>
		/// Empty until filled through the adapter's CreateGeometryContext.
		/// </summary>
		public IDrawingGeometry CreateStreamGeometry() => new GeometryAdapter(new StreamGeometry());

		/// <summary>
		/// The width includes trailing whitespace, so "ab " measures wider than "ab".
		/// </summary>
		public CommonSize MeasureTextSize(CommonFormattedText formattedText)
		{
			var text = formattedText.ToWindowsFormattedText(_dictionaries);
			return new CommonSize(text.WidthIncludingTrailingWhitespace, text.Height);
		}

		/// <summary>
		/// The text is laid out anew on every call; the origin is the top-left corner of the text.
		/// </summary>
		public void DrawText(CommonFormattedText formattedText, CommonPoint origin) =>
			_context.DrawText(formattedText.ToWindowsFormattedText(_dictionaries), origin.ToWindowsPoint());

		public void DrawLine(CommonPen pen, CommonPoint point0, CommonPoint point1) =>
			_context.DrawLine(_dictionaries.GetPen(pen), point0.ToWindowsPoint(), point1.ToWindowsPoint());

		/// <summary>
		/// A null brush or pen comes back as null from the dictionaries: no fill or no outline.
		/// </summary>
		public void DrawEllipse(CommonBrush brush, CommonPen pen, CommonPoint center, double radiusX, double radiusY) =>
			_context.DrawEllipse(_dictionaries.GetBrush(brush), _dictionaries.GetPen(pen), center.ToWindowsPoint(), radiusX, radiusY);

		public void DrawRectangle(CommonBrush brush, CommonPen pen, CommonRectangle rectangle) =>
			_context.DrawRectangle(_dictionaries.GetBrush(brush), _dictionaries.GetPen(pen), rectangle.ToWindowsRect());

		public void DrawRoundedRectangle(CommonBrush brush, CommonPen pen, CommonRectangle rectangle, double radiusX, double radiusY) =>
			_context.DrawRoundedRectangle(_dictionaries.GetBrush(brush), _dictionaries.GetPen(pen), rectangle.ToWindowsRect(), radiusX, radiusY);

		/// <summary>
		/// The path string is parsed anew on every call.
		/// </summary>
		public void DrawGeometry(CommonBrush brush, CommonPen pen, string geometryPath) =>
			_context.DrawGeometry(_dictionaries.GetBrush(brush), _dictionaries.GetPen(pen), Geometry.Parse(geometryPath));

		/// <summary>
		/// The geometry must wrap a WPF Geometry, as GeometryAdapter does, or the cast throws.
		/// </summary>
		public void DrawGeometry(CommonBrush brush, CommonPen pen, IDrawingGeometry geometryPath) =>
			_context.DrawGeometry(_dictionaries.GetBrush(brush), _dictionaries.GetPen(pen), (Geometry)geometryPath.Adaptee);

		/// <summary>
		/// The icon at the rectangle's width (whole pixels).
		/// </summary>
		public void DrawImage(IIconShell imageSource, CommonRectangle rectangle)
		{
			// The icon is asked for at the width cut to whole pixels (23.7 gives 23) and then
			// stretched to the rectangle; a null icon, or a result that is not an ImageSource,
			// draws nothing.
			if (imageSource?.GetImageSource((int)rectangle.Width) is ImageSource image)
				_context.DrawImage(image, rectangle.ToWindowsRect());
		}

		public void DrawDrawing(IDrawing drawing) => _context.DrawDrawing((Drawing)drawing.Adaptee);

		/// <summary>
		/// Lines snap to these coordinates until the matching Pop.
		/// </summary>
		public void PushGuidelineSet(double[] guidelinesX, double[] guidelinesY) =>
			_context.PushGuidelineSet(new GuidelineSet(guidelinesX, guidelinesY));

		public void PushClip(string clipGeometry) => _context.PushClip(Geometry.Parse(clipGeometry));

		public void PushClip(CommonRectangle clipRectangle) => _context.PushClip(new RectangleGeometry(clipRectangle.ToWindowsRect()));

		/// <summary>
		/// A transform with no WPF mapping, or null, is pushed as the identity, so the Pop that
		/// follows still balances it.
		/// </summary>
		public void PushTransform(CommonTransform transform) => _context.PushTransform(transform.ToWindowsTransform() ?? Transform.Identity);

		public void PushOpacity(double opacity) => _context.PushOpacity(opacity);

		/// <summary>
		/// Undoes the most recent Push, of whatever kind.
		/// </summary>
		public void Pop() => _context.Pop();

		/// <summary>
		/// The Create methods only build geometries; nothing is drawn until they are passed to
		/// DrawGeometry.
		/// </summary>
		public IDrawingGeometry CreateRectangle(CommonRectangle rectangle) => new GeometryAdapter(new RectangleGeometry(rectangle.ToWindowsRect()));

		public IDrawingGeometry CreateRectangle(CommonRectangle rectangle, double radiusX, double radiusY) =>
			new GeometryAdapter(new RectangleGeometry(rectangle.ToWindowsRect(), radiusX, radiusY));

		public IDrawingGeometry CreateLine(CommonPoint point0, CommonPoint point1) =>
			new GeometryAdapter(new LineGeometry(point0.ToWindowsPoint(), point1.ToWindowsPoint()));

		public IDrawingGeometry CreateEllipse(CommonPoint center, double radiusX, double radiusY) =>
			new GeometryAdapter(new EllipseGeometry(center.ToWindowsPoint(), radiusX, radiusY));

		public IDrawingGeometry CreateEllipse(CommonRectangle rectangle) => new GeometryAdapter(new EllipseGeometry(rectangle.ToWindowsRect()));

		public IDrawingGeometry CreatePath(string path) => new GeometryAdapter(Geometry.Parse(path));

		/// <summary>
		/// Both geometries must wrap WPF geometries; no transform is applied to the result.
		/// </summary>
		public IDrawingGeometry CombineGeometry(CommonGeometryCombineMode mode, IDrawingGeometry geometry1, IDrawingGeometry geometry2) =>
			new GeometryAdapter(Geometry.Combine((Geometry)geometry1.Adaptee, (Geometry)geometry2.Adaptee, mode.ToWindowsCombineMode(), null));

		/// <summary>
		/// Closing commits what was drawn to the drawing group.
		/// </summary>
		public void Dispose() => _context.Close();
	}
}
