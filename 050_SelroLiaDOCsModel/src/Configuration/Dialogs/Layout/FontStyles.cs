/*
 * Font style flags that combine by bit: Bold | Underline is 5, and Regular (0) sets none.
 */
using System;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    [Flags]
    public enum FontStyles
    {
        Regular = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        Strikeout = 8
    }
}
