using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types
{
    /// <summary>
    /// Тип позиции текста заголовка в зоне по ширине.
    /// </summary>
    public enum TitleAlignmentType
    {
        /// <summary>
        /// Вправо: текст заголовка выровнен вправо.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "FarText", "ResourceDescription", false)]
        Far,
        
        /// <summary>
        /// Влево: текст заголовка выровнен влево.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "NearText", "ResourceDescription", false)]
        Near,
        
        /// <summary>
        /// По центру: текст заголовка выровнен по центру.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "OnCenterText", "ResourceDescription", false)]
        Center
    }
}
