/*
 * Font settings that may override a default family and size, with operations to copy from another
 * instance and to clone.
 */
using System;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Settings
{
    public interface IFontAppearance
    {
        Boolean OverrideDefault { get; set; }
        String Family { get; set; }
        Double Size { get; set; }

        void CopyFrom(IFontAppearance other);
        IFontAppearance Clone();
    }
}
