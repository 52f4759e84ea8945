using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.IoC;
using SelroLia.DOCs.IoC.Core;
using SelroLia.DOCs.IoC.Infrastructure.Structs.UI;
using SelroLia.DOCs.UI.Utils.Common.UIFramework.Enums;
using Point = SelroLia.DOCs.IoC.Infrastructure.Structs.UI.Point;
using Rectangle = SelroLia.DOCs.IoC.Infrastructure.Structs.UI.Rectangle;
using Size = SelroLia.DOCs.IoC.Infrastructure.Structs.UI.Size;

namespace SelroLia.DOCs.UI.Utils.Common.UIFramework.Interfaces
{
    /// <summary>
    /// Framework-neutral geometry, created by an IDrawingContext and passed back to DrawGeometry,
    /// PushClip-style calls or CombineGeometry.
    /// </summary>
    public interface IDrawingGeometry
    {
        /// <summary>
        /// Оболочка над реальной геометрией.
        /// </summary>
        object Adaptee { get; }

        /// <summary>
        /// Bounding rectangle of the geometry; for a geometry still being filled it reflects only
        /// the figures added so far.
        /// </summary>
        Rectangle Bounds { get; }

        /// <summary>
        /// Созает и возвращает контекст для пользователей рисовать в собственном Geometry.
        /// </summary>
        IDrawingGeometryContext CreateGeometryContext();

    }

    /// <summary>
    /// Path-building context; each figure starts with BeginFigure, and the segment calls that
    /// follow extend it from the current point. Dispose it to finish the geometry.
    /// </summary>
    public interface IDrawingGeometryContext : IDisposable
    {
        /// <summary>
        /// Оболочка над реальным GeometryContext.
        /// </summary>
        object Adaptee { get; }

        //Перемещает породивший carret PathGeometry или StreamGeometry к указанной точке.
        void BeginFigure(Point startPoint, bool isFilled, bool isClosed);

        /// <summary>
        /// Создает линию от текущей точки до указанного endPoint и перемещает текущую точку в endPoint.
        /// </summary>
        void LineTo(Point point, bool isStroked, bool isSmoothJoin);

        /// <summary>
        /// Создает серию линий от текущей точки до указанного endPoint и перемещает текущую точку в endPoint.
        /// </summary>
        void PolyLineTo(IList<Point> points, bool isStroked, bool isSmoothJoin);

        /// <summary>
        /// Adds quadratic Bezier segments; points are taken in pairs of control point and end
        /// point, so the list length should be even.
        /// </summary>
        void PolyQuadraticBezierTo(IList<Point> points, bool isStroked, bool isSmoothJoin);

        /// <summary>
        /// Создает arc from the current point to the specified endpoint and makes the current point the specified endpoint.
        /// The arc uses the specified size, rotation angle, arc sweep, and sweep direction.
        /// </summary>
        /// <param name="point">Конечная точка нового сегмента.</param>
        /// <param name="size">Размер эллипса are.</param>
        /// <param name="rotationAngle">Угол (в градусах), при котором считается XAxisем of arc.</param>
        /// <param name="isLargeArc">True for an arc that is greater than or equal to 180 degrees; otherwise, false.</param>
        void ArcTo(Point point, Size size, double rotationAngle, bool isLargeArc, SweepDirection sweepDirection, bool isStroked, bool isSmoothJoin);

        /// <summary>
        /// Закрывает путь glyphs.
        /// </summary>
        void Close();
    }
}
