/*
 * Additional link condition; CriticalPath is 1 << 3, which is 8.
 */
namespace SelroLia.DOCs.Model.Styles.Settings
{
    public enum LinkAdditionalCondition
    {
        None = 0,
        CriticalPath = 1 << 3
    }
}
