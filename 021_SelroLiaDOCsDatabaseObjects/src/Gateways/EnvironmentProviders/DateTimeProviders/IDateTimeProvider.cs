/*
 * Supplies the current local and UTC time behind an interface instead of reading the clock
 * directly.
 */
using System;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.EnvironmentProviders.DateTimeProviders
{
    public interface IDateTimeProvider
    {
        DateTime GetDateTimeNow();

        DateTime GetDateTimeUtcNow();
    }
}
