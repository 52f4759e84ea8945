/*
 * Lists four image formats, Jpeg, Png, Pdf and Svg, which get values 0 to 3 in declaration order.
 */
using SelroLia.DOCs.IoC.Core;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces;
using SelroLia.DOCs.IoC;
using SelroLia.DOCs.IoC.Infrastructure;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.Icons;

namespace SelroLia.DOCs.UI.Utils.Common.Images
{
    public enum ImageFormat
    {
        Jpeg,
        Png,
        Pdf,
        Svg
    }
}
