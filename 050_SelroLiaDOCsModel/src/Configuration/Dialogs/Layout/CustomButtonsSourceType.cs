/*
 * Names where custom buttons come from: a global parameter, user values or macros.
 */
namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public enum CustomButtonsSourceType
    {
        GlobalParameter,
        UserValues,
        Macros
    }
}
