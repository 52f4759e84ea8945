using SelroLia.DOCs.Data.Logging.StructureLog;

namespace SelroLia.DOCs.Model.Logging
{
    /// <summary>
    /// Детали журнала структуры в строковом представлении.
    /// </summary>
    public sealed class StructureLogEventDescription : LogEventDescription
    {
        internal StructureLogEventDescription(long eventId, string description) : base(eventId, description)
        {
        }
    }
}
