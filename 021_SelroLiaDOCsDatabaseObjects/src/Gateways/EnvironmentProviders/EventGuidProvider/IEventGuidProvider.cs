/*
 * Supplies a Guid for an event through GetEventGuid.
 */
using System;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.EnvironmentProviders.EventGuidProvider
{
    public interface IEventGuidProvider
    {
        Guid GetEventGuid();
    }
}
