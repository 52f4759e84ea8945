/*
 * Logging kinds; LogDataChange, value 0, is the only member and the default.
 */
namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    public enum LoggingType
    {
        LogDataChange = 0
    }
}
