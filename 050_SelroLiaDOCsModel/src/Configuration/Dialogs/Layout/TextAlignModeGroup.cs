/*
 * Chooses how a group aligns text, such as following the parent or the children.
 */
namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public enum TextAlignModeGroup
    {
        UseParentOptions,
        AlignLocal,
        AutoSize,
        CustomSize,
        AlignWithChildren
    }
}
