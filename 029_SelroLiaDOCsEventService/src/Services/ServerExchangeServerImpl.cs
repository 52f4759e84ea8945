/*
 * Handles incoming RPC calls and passes each one on: task changes and deletions go to
 * EventServerService, while stage, signature type, access group and reference changes trigger a
 * refresh on ServerGateway.Connection. Each handler does its work synchronously and returns an
 * already completed ValueTask, so the work is finished before the reply. IsConnecting checks the
 * shared token and publishes the instance through Server, which ServerTaskService then uses to
 * send task execution results back.
 */
using System.Threading.Tasks;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.EventService.Contract;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.RPC.Server;

namespace SelroLia.DOCs.EventService.Services
{
    internal sealed class ServerExchangeServerImpl : ServerExchangeServer
    {
        /// <summary>
        /// Set on the first IsConnecting call with a valid token; until then task results are not sent back.
        /// </summary>
        internal static ServerExchangeServer Server { get; private set; }

        public override ValueTask<bool> IsConnecting(string token, ServerCallContext context)
        {
            // Stored only after the token check, so a call with a wrong token leaves the
            // instance as it is.
            var valid = ServerExchangeToken.Get() == token;
            if (valid)
                Server = this;
            return new ValueTask<bool>(valid);
        }

        public override ValueTask<bool> GetUseTransactions(ServerCallContext context)
        {
            // Returns the current EventServerService setting.
            return new ValueTask<bool>(EventServerService.UseTransactions);
        }

        public override ValueTask NotifyTaskChanged(ServerTask data, ServerCallContext context)
        {
            // The notification is fully handled on this call's thread before the completed
            // ValueTask is returned.
            EventServerService.NotifyTaskChanged(data);
            return default;
        }

        public override ValueTask NotifyTaskDeleted(int[] ids, ServerCallContext context)
        {
            EventServerService.NotifyTaskDeleted(ids);
            return default;
        }

        public override ValueTask OnStageChanged(int id, ChangeType changeType, ServerCallContext context)
        {
            // The id and change type are ignored and the whole stage list is refreshed; the
            // signature type and access group handlers below work the same way.
            ServerGateway.Connection.RefreshStages();
            return default;
        }

        public override ValueTask OnSignatureTypeChanged(int id, ChangeType changeType, ServerCallContext context)
        {
            ServerGateway.Connection.RefreshSignatureTypes();
            return default;
        }

        public override ValueTask OnAccessGroupChanged(int id, ChangeType changeType, ServerCallContext context)
        {
            ServerGateway.Connection.RefreshAccessGroups();
            return default;
        }

        public override ValueTask RefreshReferenceCatalog(int referenceId, ChangeType changeType, ServerCallContext context)
        {
            var catalog = ServerGateway.Connection.ReferenceCatalog;

            // A positive id with Changed refreshes only that reference's description, and any
            // other change type reloads the catalog. An id of 0 or less reloads the catalog and
            // refreshes each description already loaded. Example: id 12 with Changed touches
            // reference 12 alone, and an unknown id does nothing.
            if (referenceId > 0)
            {
                if (changeType == ChangeType.Changed)
                    catalog.Find(referenceId)?.RefreshDescription();
                else
                    catalog.Load();
            }
            else
            {
                catalog.Load();

                foreach (var reference in catalog.GetReferences())
                {
                    // References whose description was never loaded are skipped.
                    if (reference.DescriptionLoaded)
                        reference.RefreshDescription();
                }
            }

            return default;
        }

        public override ValueTask OnReferenceChanged(int referenceId, ServerCallContext context)
        {
            // An id not found in the catalog is ignored.
            ServerGateway.Connection.ReferenceCatalog.Find(referenceId)?.RefreshStaticReference();
            return default;
        }

        public override ValueTask UpdateServerEventHandlers(ServerCallContext context)
        {
            EventServerService.UpdateServerEventHandlers();
            return default;
        }

        public override ValueTask OnServerEventRaised(ServerCallContext context)
        {
            EventServerService.OnServerEventRaised();
            return default;
        }

        public override ValueTask UpdateProjectManagementTaskQueue(ServerCallContext context)
        {
            EventServerService.UpdateProjectManagementTaskQueue();
            return default;
        }
    }
}
