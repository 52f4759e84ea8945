using System;

using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Model.Logging.Search;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.Logging
{
    /// <summary>
    /// One update action applied within an update-history entry; the parent entry is loaded on
    /// first access.
    /// </summary>
    public sealed class UpdatesLogActApplied
    {
        private readonly Lazy<UpdatesLog> _updatesLog;

        internal UpdatesLogActApplied(Int32 eventId, Int32 updatesHistoryId, Guid updateActionGuid, DateTime applyDate,
            String updateName, String updateComment, UpdatesLogManager manager)
        {
            EventId = eventId;
            UpdatesHistoryId = updatesHistoryId;
            UpdateActionGuid = updateActionGuid;
            // Converted to local time as in UpdatesLog; a value of unspecified kind is treated as
            // UTC by ToLocalTime.
            ApplyDate = applyDate.ToLocalTime();
            UpdateName = updateName;
            UpdateComment = updateComment;
            // The query runs only when UpdatesLogEvent is read, and Lazy caches the result,
            // including a null.
            _updatesLog = new Lazy<UpdatesLog>(() =>
            {
                // A null manager is only reported on first access to UpdatesLogEvent, not at
                // construction.
                if (manager == null)
                    throw new ArgumentNullException(nameof(manager));

                using (var filter = new Filter())
                {
                    filter.Terms.Add(new LogTerm(UpdatesLogFields.Id, ComparisonOperator.Equal, updatesHistoryId));
                    // Returns null when no history row has this id.
                    return manager.Load(filter, 1).FindLast(e => e.Id == updatesHistoryId);
                }
            });
        }

        /// <summary>
        /// Идентификатор события в журнале <see cref="UpdatesLog"/>.
        /// </summary>
        public Int32 EventId { get; }
        /// <summary>
        /// Идентификатор записи журнала <see cref="UpdatesLog"/>, к которой относится действие.
        /// </summary>
        public Int32 UpdatesHistoryId { get; }
        /// <summary>
        /// Guid действия.
        /// </summary>
        public Guid UpdateActionGuid { get; }
        /// <summary>
        /// Дата применения.
        /// </summary>
        public DateTime ApplyDate { get; }
        /// <summary>
        /// Наименование действия.
        /// </summary>
        public String UpdateName { get; }
        /// <summary>
        /// Комментарий действия.
        /// </summary>
        public String UpdateComment { get; }
        /// <summary>
        /// Соответствует записи из журнала <see cref="UpdatesLog"/>. Ленивая загрузка.
        /// </summary>
        public UpdatesLog UpdatesLogEvent => _updatesLog.Value;
    }
}
