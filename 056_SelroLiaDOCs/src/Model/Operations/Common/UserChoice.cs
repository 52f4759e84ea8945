/*
 * Lists the answers a user dialog can return, with None as the first value.
 */
namespace SelroLia.DOCs.Model.Operations.Common
{
    public enum UserChoice
    {
        None,

        Ok,

        Cancel,

        Abort,
        Retry,
        Ignore,

        Yes,
        No
    }
}
