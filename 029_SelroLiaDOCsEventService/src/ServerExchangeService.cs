/*
 * Implements the WCF duplex endpoint through which a connecting peer exchanges events with this
 * process. A peer first calls IsConnecting with the token produced by GetToken. On a match, its
 * callback channel is stored in a static field and exposed through Callback for outgoing calls.
 * Task, event-handler and queue notifications are passed on to EventServerService. Stage,
 * signature type, access group and reference changes refresh caches held by
 * ServerGateway.Connection.
 */
using System;
using System.Security.Cryptography;
using System.ServiceModel;
using SelroLia.DOCs.EventService.Contract;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model;
namespace SelroLia.DOCs.EventService
{
    /// <summary>
    /// With InstanceContextMode.Single and ConcurrencyMode.Single, one instance serves every client
    /// and handles one call at a time.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, Namespace = "http://SelroLiaDOCsServer")]
    class ServerExchangeService : IServerExchangeService
    {
        private static string _token;
        public static string GetToken()
        {
            // The token is built on first use and then reused for the life of the process.
            if (_token == null)
            {
                // The alphabet has 36 characters: the ten digits, then 'a' through 'z', since '{'
                // is the character right after 'z'.
                var charBuilder = new System.Text.StringBuilder(36);
                for (int i = 0; i < 10; i++)
                {
                    charBuilder.Append(i.ToString()[0]);
                }
                for (char c = 'a'; c != '{'; c++)
                {
                    charBuilder.Append(c);
                }
                var ret = new System.Text.StringBuilder(32);
                using (var rng = new RNGCryptoServiceProvider())
                {
                    var buffer = new byte[1];
                    // With 36 symbols, limit is 256 - 256 % 36 = 252, so bytes 252 to 255 are
                    // drawn again and each symbol maps from exactly 7 byte values, which keeps the
                    // choice uniform.
                    int limit = 256 - 256 % charBuilder.Length;
                    // Capacity is 32 here, so the token is 32 characters long.
                    for (int i = 0; i < ret.Capacity; i++)
                    {
                        do
                        {
                            rng.GetBytes(buffer);
                        }
                        while (buffer[0] >= limit);
                        ret.Append(charBuilder[buffer[0] % charBuilder.Length]);
                    }
                }

                _token = ret.ToString();
            }
            return _token;
        }

        private static IServerExchangeServiceCallback _callback;

        public static IServerExchangeServiceCallback Callback
        {
            get { return _callback; }
        }

        public bool IsConnecting(string token)
        {
            // Fails while no token has been generated, so GetToken must run before any peer can
            // connect.
            if (_token == null || token == null || !TokensEqual(_token, token))
            {
                return false;
            }
            // Replaces any earlier channel, so Callback refers to the most recently accepted peer.
            _callback = OperationContext.Current.GetCallbackChannel<IServerExchangeServiceCallback>();
            return true;
        }

        private static bool TokensEqual(string expected, string actual)
        {
            // Differing lengths make diff nonzero from the start. Every character of expected is
            // checked without an early exit. For example, "ab" against "a" gives 2 ^ 1 = 3, so the
            // result is false.
            int diff = expected.Length ^ actual.Length;
            for (int i = 0; i < expected.Length; i++)
            {
                diff |= expected[i] ^ (i < actual.Length ? actual[i] : 0);
            }
            return diff == 0;
        }

        public bool GetUseTransactions()
        {
            return EventServerService.UseTransactions;
        }

        public void NotifyTaskChanged(ServerTask data)
        {
            EventServerService.NotifyTaskChanged(data);
        }

        public void NotifyTaskDeleted(int[] ids)
        {
            EventServerService.NotifyTaskDeleted(ids);
        }

        public void OnStageChanged(int id, ChangeType changeType)
        {
            ServerGateway.Connection.RefreshStages();
        }

        public void OnSignatureTypeChanged(int id, ChangeType changeType)
        {
            ServerGateway.Connection.RefreshSignatureTypes();
        }

        public void OnAccessGroupChanged(int id, ChangeType changeType)
        {
            ServerGateway.Connection.RefreshAccessGroups();
        }

        public void RefreshReferenceCatalog(int referenceId, ChangeType changeType)
        {
            ReferenceCatalog catalog = ServerGateway.Connection.ReferenceCatalog;

            // A positive id targets one reference. Changed refreshes only its description, if
            // found, and any other change type reloads the catalog. A non-positive id reloads the
            // catalog and refreshes only descriptions that were already loaded.
            if (referenceId > 0)
            {
                if (changeType == ChangeType.Changed)
                {
                    ReferenceInfo info = catalog.Find(referenceId);

                    if (info != null)
                    {
                        info.RefreshDescription();
                    }
                }
                else
                {
                    catalog.Load();
                }
            }
            else
            {
                catalog.Load();
                foreach (ReferenceInfo info in catalog.GetReferences())
                {
                    if (info.DescriptionLoaded)
                    {
                        info.RefreshDescription();
                    }
                }
            }
        }

        public void OnReferenceChanged(int referenceId)
        {
            // An id missing from the catalog is ignored.
            ReferenceInfo info = ServerGateway.Connection.ReferenceCatalog.Find(referenceId);
            
            if (info != null)
            {
                info.RefreshStaticReference();
            }
        }

        public void UpdateServerEventHandlers()
        {
            EventServerService.UpdateServerEventHandlers();
        }

        public void OnServerEventRaised()
        {
            EventServerService.OnServerEventRaised();
        }

        public void UpdateProjectManagementTaskQueue()
        {
            EventServerService.UpdateProjectManagementTaskQueue();
        }
    }
}
