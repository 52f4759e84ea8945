/*
 * Chooses whether data comes from the current object or from a formula.
 */
namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public enum DataSourceMode
    {
        CurrentObject,
        Formula
    }
}
