/*
 * Lists five horizontal positions, each tied through
 * AdvancedEnumsExtensions.ResourceKeyDescription to a key in the Texts resources for its
 * description.
 */
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types
{
    public enum HorizontalPositionType
    {
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "OnLeftOutsideText", "ResourceDescription", false)]
        LeftOutside,
       
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "OnLeft", "ResourceDescription", false)]
        Left,

        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "OnCenterText", "ResourceDescription", false)]
        Center,
       
        /// <summary>
        /// Key strings must match Texts entries exactly as written, so Left and Right keep keys
        /// without the Text suffix used by the others.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "OnRigth", "ResourceDescription", false)]
        Right,
        
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "OnRightOutsideText", "ResourceDescription", false)]
        RightOutside
    }
}
