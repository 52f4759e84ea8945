/*
 * Data-log variant of LogEventDescription that only passes the event id and description to its
 * base.
 */
using SelroLia.DOCs.Data.Logging;

namespace SelroLia.DOCs.Model.Logging
{
    public sealed class DataLogEventDescription : LogEventDescription
    {
        internal DataLogEventDescription(long eventId, string description)
            : base(eventId, description)
        {
        }
    }
}
