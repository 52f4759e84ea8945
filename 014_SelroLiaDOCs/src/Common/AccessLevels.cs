/*
 * Holds the default access level, whose value is zero.
 */
namespace SelroLia.DOCs.Common
{
    public static class AccessLevels
    {
        public const int DefaultLevel = 0;
    }
}
