/*
 * Supplies the default look of a road-map style element. BaseStyleElementObject calls the three
 * Create overrides to get visual, text and label settings. This class fills them with two shapes,
 * one inner text setting and one footnote label.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.ScheduleChart.Styles;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Styles.Settings;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Access;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.Views;
namespace SelroLia.DOCs.References.Styles
{
	public class StyleRoadMapElementObject : BaseStyleElementObject
	{
				/// <summary>
				/// Colour constants used only by CreateVisualSettings.
				/// </summary>
				private const int GrayColor = unchecked((int)0xff808080);
		
				private const int LightGrayColor = unchecked((int)0xffd3d3d3);
		
				private const int LightGreenColor = unchecked((int)0xff90ee90);
		
				private const int TransparentColor = 0xffffff;
		        /// <summary>
        /// Создать визуальные параметры по умолчанию.
        /// </summary>
        /// <returns>Визуальные параметры по умолчанию.</returns>
        protected override Dictionary<VisualType, VisualSetting> CreateVisualSettings()
        {
            // Each call builds a new dictionary, so objects never share default entries. Both
            // shapes lock size and radius. PlanFootnote also sets CanChangeBorderParams to false,
            // which MainRectangle does not.
            Dictionary <VisualType, VisualSetting> visualSettings = new Dictionary<VisualType, VisualSetting>();
            visualSettings.Add(VisualType.MainRectangle, new VisualSetting(true, LightGreenColor, 100, 0, GrayColor, 1) { CanChangeSize = false, CanChangeRadius = false });
            visualSettings.Add(VisualType.PlanFootnote, new VisualSetting(true, LightGrayColor, 100, 0, TransparentColor, 0) { CanChangeSize = false, CanChangeRadius = false, CanChangeBorderParams = false });
            return visualSettings;
        }
        /// <summary>
        /// Создать настройки текста по умолчанию.
        /// </summary>
        /// <returns>Настройки текста по умолчанию.</returns>
        protected override Dictionary <TextPosition, TextSetting> CreateTextSettings()
        {
            // A single default, for the inner position, whose first argument is an empty string.
            return new Dictionary<TextPosition, TextSetting> { { TextPosition.Inner, new TextSetting("", false, 4) } };
        }

        /// <summary>
        /// Создать настройки подписей по умолчанию.
        /// </summary>
        /// <returns>Настройки подписей по умолчанию.</returns>
        protected override Dictionary <Tuple<VisualType, LabelType>, LabelSetting> CreateLabelSettings()
        {
            Dictionary<Tuple<VisualType, LabelType>, LabelSetting> labelSettings = new Dictionary<Tuple<VisualType, LabelType>, LabelSetting>();
            // GenerateLabelKey builds the Tuple key this dictionary uses. Only the begin label of
            // PlanFootnote gets a default, and its size is locked.
            labelSettings.Add(
                GenerateLabelKey(VisualType.PlanFootnote, LabelType.Begin),
                new LabelSetting(true, -7163312, 100) { CanChangeSize = false });
            return labelSettings;
        }
		
		internal StyleRoadMapElementObject(StylesReference reference)
			: base(reference)
		{
		}
		
		public StyleType Class
		{
			get
			{
				return base.Class;
			}
		}
	}
}
