/*
 * Contract for a drawing, with the Adaptee and Bounds of IDrawing, that holds child drawings, has
 * a settable transform and opacity, and can be opened or cloned.
 */
using System.Collections.Generic;
using SelroLia.DOCs.UI.Utils.Common.UIFramework.Transformations;

namespace SelroLia.DOCs.UI.Utils.Common.UIFramework.Interfaces
{
    public interface IDrawingGroup : IDrawing
    {
        /// <summary>
        /// Создает контекст для рисования в DrawingGroup.
        /// </summary>
        IDrawingContext Open();

        Transform Transform { get; set; }

        /// <summary>
        /// Children has only a getter, but callers can still add or remove items through the IList
        /// it returns.
        /// </summary>
        IList<IDrawing> Children { get; }

        double Opacity { get; set; }

        IDrawingGroup Clone();
    }
}
