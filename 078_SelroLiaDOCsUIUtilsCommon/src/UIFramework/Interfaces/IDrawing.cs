using System;
using SelroLia.DOCs.IoC;
using SelroLia.DOCs.IoC.Core;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.Icons;
using SelroLia.DOCs.IoC.Infrastructure.Structs.UI;
using SelroLia.DOCs.UI.Utils.Common.UIFramework.Enums;
using SelroLia.DOCs.UI.Utils.Common.UIFramework.Transformations;
using Rectangle = SelroLia.DOCs.IoC.Infrastructure.Structs.UI.Rectangle;

namespace SelroLia.DOCs.UI.Utils.Common.UIFramework.Interfaces
{
    /// <summary>
    /// Framework-neutral wrapper over a finished drawing; Adaptee holds the framework object, so
    /// callers that unwrap it depend on the concrete framework.
    /// </summary>
    public interface IDrawing
    {
        /// <summary>
        /// Оболочка над реальной отрисовкой.
        /// </summary>
        object Adaptee { get; }

        /// <summary>
        /// Area covered by the drawing content, in the same coordinates used when it was drawn.
        /// </summary>
        Rectangle Bounds { get; }
    }


    /// <summary>
    /// Recording context for drawing commands; dispose it when done, since it is IDisposable and
    /// the recorded content may not be complete until then.
    /// </summary>
    public interface IDrawingContext : IDisposable
    {
        /// <summary>
        /// DrawingContext.
        /// </summary>
        object Adaptee { get; }

        /// <summary>
        /// Name of the underlying UI framework, letting callers check which Adaptee type to expect
        /// before casting it.
        /// </summary>
        string FrameWorkName { get; }

        /// <summary>
        /// Создать и вернуть новую группу отрисовки, которая позволяет добавлять несколько объектов на одном и том же объекте рисунка.
        /// </summary>
        IDrawingGroup CreateDrawingGroup();
        /// <summary>
        /// Creates an empty geometry to be filled through its CreateGeometryContext.
        /// </summary>
        IDrawingGeometry CreateStreamGeometry();

        /// <summary>
        /// Measures text without drawing it, so layout can be computed before DrawText is called
        /// with the chosen origin.
        /// </summary>
        Size MeasureTextSize(CommonFormattedText formattedText);

        ///<summary>
        /// Рисует текст.
        ///</summary>
        void DrawText(CommonFormattedText formattedText, Point origin);

        ///<summary>
        /// Рисует линию, которая соединяет две точки.
        ///</summary>
        void DrawLine(CommonPen pen, Point point0, Point point1);

        /// <summary>
        /// Рисует заполненный эллипс с объектом Pen, если Pen не равен нулю.
        /// </summary>
        void DrawEllipse(CommonBrush brush, CommonPen pen, Point center, double radiusX, double radiusY);

        /// <summary>
        /// Рисует прямоугольник.
        /// </summary>
        void DrawRectangle(CommonBrush brush, CommonPen pen, Rectangle rectangle);

        /// <summary>
        /// Рисует прямоугольник с заданными пользователем углами.
        /// </summary>
        void DrawRoundedRectangle(CommonBrush brush, CommonPen pen, Rectangle rectangle, double radiusX, double radiusY);

        /// <summary>
        /// Рисует указанную геометрию с указанным Brush и Pen.
        /// </summary>
        void DrawGeometry(CommonBrush brush, CommonPen pen, string geometryPath);

        /// <summary>
        /// Рисует указанную геометрию с указанным Brush и Pen.
        /// </summary>
        void DrawGeometry(CommonBrush brush, CommonPen pen, IDrawingGeometry geometryPath);

        /// <summary>
        /// Рисует указанное изображение.
        /// </summary>
        void DrawImage(IIconShell imageSource, Rectangle rectangle);

        /// <summary>
        /// Записывает IDrawing содержимое, связанное с этим DrawingContext.
        /// </summary>
        /// <param name="drawing"></param>
        void DrawDrawing(IDrawing drawing);

        /// <summary>
        /// Вставляет объект GuidelineSet в выдачу рисунка.
        /// </summary>
        void PushGuidelineSet(double[] guidelinesX, double[] guidelinesY);

        /// <summary>
        /// Устанавливает обрезку на основе описанной геометрии.
        /// </summary>
        void PushClip(string clipGeometry);

        /// <summary>
        /// Устанавливает обрезку на основе описанной геометрии.
        /// </summary>
        void PushClip(Rectangle clipRectangle);

        /// <summary>
        /// Вставляет Transform в выдачу рисунка.
        /// </summary>
        void PushTransform(Transform transform);

        /// <summary>
        /// Вставляет объект OpacityEffect в выдачу Drawing.
        /// </summary>
        void PushOpacity(double opacity);

        /// <summary>
        /// Удалить последний Transform, GuidelineSet, OpacityEffect, или Clip, который был нажат в контекст рисунка.
        /// </summary>
        void Pop();

        /// <summary>
        /// Возвращает объект Geometry, инкапсулирующий прямоугольник.
        /// </summary>
        IDrawingGeometry CreateRectangle(Rectangle rectangle);

        /// <summary>
        /// Возвращает объект Geometry, инкапсулирующий прямоугольник с заданными округленными углами.
        /// </summary>
        IDrawingGeometry CreateRectangle(Rectangle rectangle, double radiusX, double radiusY);

        /// <summary>
        /// Возвращает объект Geometry, инкапсулирующий линию.
        /// </summary>
        IDrawingGeometry CreateLine(Point point0, Point point1);

        /// <summary>
        /// Возвращает объект Geometry, инкапсулирующий окружность.
        /// </summary>
        IDrawingGeometry CreateEllipse(Point center, double radiusX, double radiusY);

        /// <summary>
        /// Возвращает объект Geometry, инкапсулирующий окружность.
        /// </summary>
        IDrawingGeometry CreateEllipse(Rectangle rectangle);

        /// <summary>
        /// Возвращает объект Geometry, инкапсулирующий контур.
        /// </summary>
        IDrawingGeometry CreatePath(string path);

        /// <summary>
        /// Комбинирует geometry2 в geometry1 в соответствии с правилами указанного режима объединения geometry2.
        /// </summary>
        IDrawingGeometry CombineGeometry(GeometryCombineMode mode, IDrawingGeometry geometry1, IDrawingGeometry geometry2);
    }
}
