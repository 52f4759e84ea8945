/*
 * Manager for the updates log, built on SpecialLogManager. It adds loading of the update actions
 * applied under a given event. The synchronous and asynchronous paths fetch the same raw records
 * from the server and share one step that turns them into UpdatesLogActApplied objects. Each of
 * those objects keeps this manager so that it can later load its own UpdatesLog entry on demand.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Logging.UpdatesLog;
using SelroLia.DOCs.Data.Structure;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.RPC.Client;

namespace SelroLia.DOCs.Model.Logging
{
    public sealed class UpdatesLogManager : SpecialLogManager<UpdatesLog>
    {
        #region Конструктор

        public UpdatesLogManager(ServerConnection connection) : base(connection) { }

        #endregion
        #region SpecialLogManager[T]

        /// <summary>
        /// Tells the base manager which log this is. The base presumably uses it for its generic
        /// load paths.
        /// </summary>
        protected override LogManagerType Type => LogManagerType.Update;

        #endregion
        #region Загрузка

        /// <summary>
        /// Blocking server call. The async overload below returns the same list.
        /// </summary>
        public List<UpdatesLogActApplied> GetUpdatesLogActionsApplied(Int32 eventId)
        {
            var actionApplieds = Connection.Server.GetUpdatesLogActionsApplied(eventId);

            return ProcessUpdatesLogActionsApplied(actionApplieds);
        }

        /// <summary>
        /// ConfigureAwait(false) continues off the caller's context, so the conversion step may run
        /// on a thread-pool thread.
        /// </summary>
        public async Task<List<UpdatesLogActApplied>> GetUpdatesLogActionsAppliedAsync(
            Int32 eventId, CancellationToken token = default)
        {
            var actionApplieds = await Connection.Server.GetUpdatesLogActionsAppliedAsync(eventId, token)
                .ConfigureAwait(continueOnCapturedContext: false);

            return ProcessUpdatesLogActionsApplied(actionApplieds);
        }

        /// <summary>
        /// The list is sized to the array length beforehand. Input order is kept. An empty array
        /// gives an empty list.
        /// </summary>
        private List<UpdatesLogActApplied> ProcessUpdatesLogActionsApplied(UpdatesLogActionApplied[] actionApplieds)
        {
            var result = new List<UpdatesLogActApplied>(actionApplieds.Length);

            foreach (var apl in actionApplieds)
            {
                // Passing this lets each item load its UpdatesLog record only when UpdatesLogEvent
                // is first read, through a filter on UpdatesHistoryId. ApplyDate is converted to
                // local time in the item's constructor.
                var aplObj = new UpdatesLogActApplied(apl.EventId, apl.UpdatesHistoryId, apl.UpdateActionGuid,
                    apl.ApplyDate, apl.UpdateName, apl.UpdateComment, this);

                result.Add(aplObj);
            }

            return result;
        }

        #endregion
        #region Загрузка

        /// <summary>
        /// Supplies the converter that the base class uses to turn loaded rows into UpdatesLog
        /// objects. The cancellation token is passed into the converter.
        /// </summary>
        internal override DataTableConverter<UpdatesLog> CreateConverter(CancellationToken token = default)
        {
            return new UpdatesLogConverter(Connection, token);
        }

        #endregion
    }
}
