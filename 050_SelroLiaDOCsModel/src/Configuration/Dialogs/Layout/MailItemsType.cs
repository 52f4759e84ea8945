/*
 * Filters mail items to all of them, or only messages, tasks or assignments.
 */
namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public enum MailItemsType
    {
        All,
        Messages,
        Tasks,
        Assignments
    }
}
