/*
 * How printed content is fitted to the page: not at all, or to the visible part, width, grid width
 * or height.
 */
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.PrintingProfiles
{
    public enum FitContentMode
    {
        None,
        FitVisible,
        FitWidth,
        FitGridWidth,
        FitHeight
    }
}
