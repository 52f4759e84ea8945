/*
 * Names where a layout element takes its objects from, such as a formula.
 */
namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public enum ObjectsSource
    {
        DialogObject,
        Reference,
        Formula,
        ReferenceObjects
    }
}
