/*
 * Wraps a WPF Geometry as a framework-neutral geometry. Its figures are written through a nested
 * context adapter that forwards each path command to a StreamGeometryContext, converting points,
 * sizes and sweep direction on the way. Only a StreamGeometry can be written this way, and the
 * context must be closed, through Close or Dispose, before the figures become part of the
 * geometry.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using SelroLia.DOCs.UI.Utils.Common.UIFramework.Interfaces;
using CommonPoint = SelroLia.DOCs.IoC.Infrastructure.Structs.UI.Point;
using CommonRectangle = SelroLia.DOCs.IoC.Infrastructure.Structs.UI.Rectangle;
using CommonSize = SelroLia.DOCs.IoC.Infrastructure.Structs.UI.Size;
using CommonSweepDirection = SelroLia.DOCs.UI.Utils.Common.UIFramework.Enums.SweepDirection;

namespace SelroLia.DOCs.UI.Utils.UIFramework
{
	/// <summary>
	/// A WPF geometry as a framework-neutral one; a stream geometry is filled through
	/// CreateGeometryContext.
	/// </summary>
	public class GeometryAdapter : IDrawingGeometry
	{
		public GeometryAdapter(Geometry geometry)
		{
			NativeGeometry = geometry;
		}

		/// <summary>
		/// Exposed both as a typed geometry and, through Adaptee, as an object for code that casts
		/// it back.
		/// </summary>
		public Geometry NativeGeometry { get; }

		public object Adaptee => NativeGeometry;

		/// <summary>
		/// An empty geometry reports CommonRectangle.Empty, through ToCommonRectangle.
		/// </summary>
		public CommonRectangle Bounds => NativeGeometry.Bounds.ToCommonRectangle();

		/// <summary>
		/// Only a stream geometry can be filled; opening it again replaces its figures.
		/// </summary>
		public IDrawingGeometryContext CreateGeometryContext()
		{
			// Any other kind of geometry makes the cast throw InvalidCastException; opening the
			// stream geometry discards the figures it already held.
			return new GeometryContextAdapter(((StreamGeometry)NativeGeometry).Open());
		}

		/// <summary>
		/// Each method forwards one path command; figures begin with BeginFigure and then continue
		/// from the last point.
		/// </summary>
		private sealed class GeometryContextAdapter : IDrawingGeometryContext
		{
			private readonly StreamGeometryContext _context;

			public GeometryContextAdapter(StreamGeometryContext context)
			{
				_context = context;
			}

			public object Adaptee => _context;

			public void BeginFigure(CommonPoint startPoint, bool isFilled, bool isClosed) =>
				_context.BeginFigure(startPoint.ToWindowsPoint(), isFilled, isClosed);

			public void LineTo(CommonPoint point, bool isStroked, bool isSmoothJoin) =>
				_context.LineTo(point.ToWindowsPoint(), isStroked, isSmoothJoin);

			/// <summary>
			/// The points are copied into a new list of WPF points on each call.
			/// </summary>
			public void PolyLineTo(IList<CommonPoint> points, bool isStroked, bool isSmoothJoin) =>
				_context.PolyLineTo(points.Select(x => x.ToWindowsPoint()).ToList(), isStroked, isSmoothJoin);

			public void PolyQuadraticBezierTo(IList<CommonPoint> points, bool isStroked, bool isSmoothJoin) =>
				_context.PolyQuadraticBezierTo(points.Select(x => x.ToWindowsPoint()).ToList(), isStroked, isSmoothJoin);

			/// <summary>
			/// Only Clockwise maps to clockwise; any other value turns counterclockwise.
			/// </summary>
			public void ArcTo(CommonPoint point, CommonSize size, double rotationAngle, bool isLargeArc, CommonSweepDirection sweepDirection, bool isStroked, bool isSmoothJoin) =>
				_context.ArcTo(point.ToWindowsPoint(), size.ToWindowsSize(), rotationAngle, isLargeArc,
					sweepDirection == CommonSweepDirection.Clockwise ? SweepDirection.Clockwise : SweepDirection.Counterclockwise, isStroked, isSmoothJoin);

			/// <summary>
			/// Close and Dispose do the same: they close the stream context and commit the figures
			/// written.
			/// </summary>
			public void Close() => _context.Close();

			public void Dispose() => _context.Close();
		}
	}
}
