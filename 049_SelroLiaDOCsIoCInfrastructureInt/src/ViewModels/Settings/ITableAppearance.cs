/*
 * Groups the appearance options of a table: scrolling, border and grid lines, row alternation,
 * text wrapping, editor behaviour, grouping, image height, font, navigation, and column
 * customization, sorting, filtering and row fixing. Several options are typed BooleanFlag rather
 * than Boolean, so they can hold whatever values that enum defines instead of only true or false.
 */
using System;
using SelroLia.DOCs.IoC.Infrastructure.Enums.Common;
using SelroLia.DOCs.IoC.Infrastructure.Enums.Settings;
using SelroLia.DOCs.IoC.Infrastructure.Enums.UI;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Settings
{
    public interface ITableAppearance
    {
        Boolean AllowPerPixelScrolling { get; set; }
        Boolean AllowCascadeUpdate { get; set; }
        BooleanFlag AutoWidth { get; set; }
        Boolean ShowBorder { get; set; }
        BooleanFlag ShowHorizontalLines { get; set; }
        BooleanFlag ShowVerticalLines { get; set; }
        Boolean ShowNodeConnectingLines { get; set; }
        BooleanFlag UseRowColorAlternation { get; set; }
        Boolean AllowTextWrapping { get; set; }
        Boolean ImmediateShowEditor { get; set; }
        Boolean IsEnabled { get; set; }
        Boolean ShowGroupedColumns { get; set; }
        Boolean AutoExpandAllGroups { get; set; }
        Boolean UseImagesHeight { get; set; }
        int ImagesHeight { get; set; }
        Boolean AllowEditMultipeRowsCommand { get; set; }
        /// <summary>
        /// Font has only a getter, so callers change the font through the returned IFontAppearance
        /// instead of replacing it.
        /// </summary>
        IFontAppearance Font { get; }
        NavigationStyle NavigationStyle { get; set; }
        Boolean AllowColumnsCustomization { get; set; }
        Boolean AllowColumnsSort { get; set; }
        Boolean AllowColumnFilter { get; set; }
        /// <summary>
        /// Typed RowFixingPosition rather than Boolean, despite the Allow prefix in its name.
        /// </summary>
        RowFixingPosition AllowRowFixing { get; set; }
    }
}
