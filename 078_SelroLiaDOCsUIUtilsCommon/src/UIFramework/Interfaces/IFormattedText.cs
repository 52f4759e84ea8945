/*
 * Contract for text that exposes its framework object as Adaptee, has settable maximum height and
 * width, and builds highlight geometry at an origin point.
 */
using SelroLia.DOCs.IoC;
using SelroLia.DOCs.IoC.Core;
using SelroLia.DOCs.IoC.Infrastructure.Structs.UI;

namespace SelroLia.DOCs.UI.Utils.Common.UIFramework.Interfaces
{
    public interface IFormattedText
    {
        object Adaptee { get; }
        string Text { get; }
        double MaxTextHeight { get; set; }
        double MaxTextWidth { get; set; }

        IDrawingGeometry BuildHighlightGeometry(Point origin);
        /// <summary>
        /// Overload that also takes a character range, given by startIndex and count.
        /// </summary>
        IDrawingGeometry BuildHighlightGeometry(Point origin, int startIndex, int count);
    }
}
