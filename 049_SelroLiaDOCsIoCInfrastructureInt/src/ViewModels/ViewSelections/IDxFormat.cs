/*
 * Formatting contract over an underlying object exposed as Adaptee, with font weight, foreground,
 * font style and text decorations, plus a freeze operation and a flag reporting whether it is
 * frozen.
 */
using System;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.UI;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base.UI;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.ViewSelections
{
    public interface IDxFormat
    {
        Object Adaptee { get; }
        Boolean IsFrozen { get; }

        void Freeze();

        #region Form

        IFontWeight FontWeight { get; set; }
        IBrushes Foreground { get; set; }
        IFontStyle FontStyle { get; set; }
        ITextDecorations TextDecorations { get; set; }

        #endregion
    }
}
