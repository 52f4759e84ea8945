/*
 * All, value 0, is the default; None is 2 and ExcludingVersionAndEdit sits between at 1.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    public enum UpdateSystemFieldsMode
    {
        All = 0,
        ExcludingVersionAndEdit = 1,
        None = 2,
    }
}
