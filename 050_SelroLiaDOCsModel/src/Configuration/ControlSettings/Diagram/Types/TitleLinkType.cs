/*
 * Names what a diagram title is linked to: a group or a legend.
 */
namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types
{
    public enum TitleLinkType
    {
        Group,
        Legend
    }
}
