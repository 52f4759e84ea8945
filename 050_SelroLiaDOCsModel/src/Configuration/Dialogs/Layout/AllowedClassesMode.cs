/*
 * Sets whether the selected classes are the only ones allowed or the ones forbidden.
 */
namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public enum AllowedClassesMode
    {
        AllowSelected,
        ForbidSelected
    }
}
