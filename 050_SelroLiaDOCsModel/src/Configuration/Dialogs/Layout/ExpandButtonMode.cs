/*
 * Chooses normal or inverted mode for an expand button.
 */
namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public enum ExpandButtonMode
    {
        Normal,
        Inverted
    }
}
