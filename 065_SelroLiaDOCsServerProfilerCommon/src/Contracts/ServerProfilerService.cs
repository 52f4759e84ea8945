/*
 * Opens an RPC profiler client to a server, registers this machine and user with it, and caches
 * the client views, parameter groups and parameters that registration returns for later lookups.
 * Every public constructor funnels into the six-argument one, which creates the client, registers,
 * and builds the lookup dictionaries from the result. The client's request-complete notifications
 * are forwarded through RequestComplete. Server statistics are fetched only when
 * LoadServerStatistics is called. Dispose or the finalizer unregisters and closes the channel
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Common.Helpers.Configuration;
using SelroLia.DOCs.Database.Profiler;
using SelroLia.DOCs.Data.Profiler;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.DatabaseToolkit.Services;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Exceptions;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.ServerProfiler.Common.Contracts
{
    public sealed class ServerProfilerService : IDisposable
    {
        /// <summary>
        /// Runs Close if Dispose was never called, including for an instance whose constructor
        /// threw after the client was created.
        /// </summary>
        ~ServerProfilerService()
        {
            Close();
        }

        private void Close()
        {
            if (_service == null)
            {
                return;
            }

            // Any failure while unregistering or closing is swallowed; the client is dropped
            // regardless, so a second call returns at once.
            try
            {
                _service.Unregister();
                _service.Channel.Close();
            }
            catch
            {
                ;
            }

            _service = null;
        }

        public string ServerName { get; private set; }

        private ProfilerClient _service;

        /// <summary>
        /// Three views of the same registration data: names by id, full info by id, and the list as
        /// received.
        /// </summary>
        private readonly Dictionary<int, string> _clientViews;
        private readonly Dictionary<int, ClientViewInfo> _clientViewsDictionary;
        private readonly List<ClientViewInfo> _clientViewsInfo;

        private readonly List<SimpleParameter> _parameters;
        private readonly Dictionary<int, SimpleParameter> _parameterByID;

        /// <summary>
        /// Groups are indexed both by id and by lower-cased table name, so table lookups ignore
        /// case.
        /// </summary>
        private readonly List<SimpleParameterGroup> _parameterGroups;
        private readonly Dictionary<int, SimpleParameterGroup> _parameterGroupsByID;
        private readonly Dictionary<string, SimpleParameterGroup> _parameterGroupsByTable;

        /// <summary>
        /// Leaves every cache null; the null checks in the client view lookups cover such an
        /// instance.
        /// </summary>
        private ServerProfilerService()
        {

        }

        public ServerProfilerService(string serverName)
            : this(
                  serverName,
                  null,
                  null,
                  DataFormatterSettings.DefaultCommunicationMode,
                  DataFormatterSettings.DefaultDataSerializerAlgorithm,
                  DataFormatterSettings.DefaultCompressionAlgorithm)
        {

        }

        public ServerProfilerService(
            string serverName,
            CommunicationMode communication,
            DataSerializerAlgorithm dataSerializer,
            CompressionAlgorithm compression
            )
            : this(serverName, null, null, communication, dataSerializer, compression)
        {

        }

        public ServerProfilerService(
            string serverName,
            string userName,
            string password)
            : this(
                  serverName,
                  userName,
                  password,
                  DataFormatterSettings.DefaultCommunicationMode,
                  DataFormatterSettings.DefaultDataSerializerAlgorithm,
                  DataFormatterSettings.DefaultCompressionAlgorithm)
        {

        }

        public ServerProfilerService(
            string serverName,
            string userName,
            string password,
            CommunicationMode communication,
            DataSerializerAlgorithm dataSerializer,
            CompressionAlgorithm compression)
        {
            var userNameCopy = userName;
            // The password is sent only as an MD5 hash; a null password stays null.
            var passwordCopy = password == null ? null : Md5Helper.GetMD5Hash(password);
            // Sets _service and ServerName; the Register call below depends on the client created
            // here.
            CreateService(serverName, userName, communication, dataSerializer, compression);
            var sid = WindowsHelper.GetSid();

            RegisterResult result;
            // Each failure is rethrown as InvalidOperationException with a localized message;
            // server-not-found includes the server name, and any other error appends its own
            // message.
            try
            {
                result = _service.Register(userNameCopy, passwordCopy, sid, System.Environment.MachineName);
            }
            catch (ServiceNotFoundException exception)
            {
                throw new InvalidOperationException(
                    string.Format(Resources.Strings.Messages.ServerNotFoundExceptionMessage, serverName),
                    exception);
            }
            catch (ServiceAuthorizationException exception)
            {
                throw new InvalidOperationException(Resources.Strings.Messages.AuthorizationErrorExceptionMessage, exception);
            }
            catch (Exception exception)
            {
                throw new InvalidOperationException(Resources.Strings.Messages.CommunicationErrorExceptionMessage + " " + exception.Message, exception);
            }

            // A completed call can still refuse access; both refusal statuses throw, and any other
            // status goes on to build the caches.
            if (result.Status == RegisterStatus.AuthorizationError)
            {
                throw new InvalidOperationException(Resources.Strings.Messages.AuthorizationErrorExceptionMessage + System.Environment.NewLine + Resources.Strings.Messages.AuthorizationErrorExceptionDetails);
            }

            if (result.Status == RegisterStatus.NotAdministrator)
            {
                throw new InvalidOperationException(Resources.Strings.Messages.AuthorizationErrorExceptionMessage + System.Environment.NewLine + Resources.Strings.Messages.AdminRightsRequired);
            }

            _clientViewsInfo = result.ClientViewNames;
            // ToDictionary throws if registration returns two entries with the same id.
            _clientViews = result.ClientViewNames.ToDictionary(item => item.ClientViewId, item => item.Name);
            _clientViewsDictionary = result.ClientViewNames.ToDictionary(item => item.ClientViewId, item => item);

            _parameterGroups = result.ParameterGroups;
            _parameterGroupsByID = _parameterGroups.ToDictionary(pair => pair.Id, pair => pair);
            _parameterGroupsByTable = new Dictionary<string, SimpleParameterGroup>();
            // Indexer assignment lets a later group with the same lower-cased table name replace
            // an earlier one instead of throwing.
            _parameterGroups.ForEach(group => _parameterGroupsByTable[group.TableName.ToLowerInvariant()] = group);

            _parameters = result.Parameters;
            _parameterByID = _parameters.ToDictionary(x => x.Id, x => x);

            // For id 0 the name is the system text but GetClientViewInfo returns null, so a new
            // info carrying that name is built. An unknown positive id gives a null name and an
            // info whose name is null.
            CurrentClientViewName = GetClientViewName(result.ClientViewId);
            var clientViewInfo = GetClientViewInfo(result.ClientViewId);
            if (clientViewInfo == null)
            {
                clientViewInfo = new ClientViewInfo();
                clientViewInfo.Name = CurrentClientViewName;
            }

            CurrentClientViewInfo = clientViewInfo;
        }

        public void LoadServerStatistics()
        {
            try
            {
                var serverStatistics = _service.GetServerStatistics();
                // Stores a clone of the returned statistics; until this runs, ServerStatistics
                // stays null. Failures are wrapped in plain Exception, unlike in the constructor.
                ServerStatistics = (ToolkitDatabaseInformation)serverStatistics.Clone();
            }
            catch (ServiceNotFoundException exception)
            {
                throw new Exception(string.Format(Resources.Strings.Messages.ServerNotFoundExceptionMessage, ServerName), exception);
            }
            catch (ServiceAuthorizationException exception)
            {
                throw new Exception(Resources.Strings.Messages.AuthorizationErrorExceptionMessage, exception);
            }
            catch (Exception exception)
            {
                throw new Exception(Resources.Strings.Messages.CommunicationErrorExceptionMessage + " " + exception.Message, exception);
            }
        }

        public ToolkitDatabaseInformation ServerStatistics { get; set; }

        public void Dispose()
        {
            Close();
            // Close has already run, so finalization would only repeat a no-op.
            GC.SuppressFinalize(this);
        }

        public event RequestCompleteDelegate RequestComplete;

        public string CurrentClientViewName { get; private set; }

        public ClientViewInfo CurrentClientViewInfo { get; private set; }

        public List<string> GetClientViewNames()
        {
            return _clientViews.Values.ToList();
        }

        /// <summary>
        /// Returns the cached list itself, not a copy; the dictionary getter below does the same.
        /// </summary>
        public List<ClientViewInfo> GetClientViews()
        {
            return _clientViewsInfo;
        }

        public Dictionary<int, ClientViewInfo> GetClientViewsDictionary()
        {
            return _clientViewsDictionary;
        }

        internal string GetClientViewName(int id)
        {
            // Id 0 maps to the system view name; a negative id, an unknown id or a missing cache
            // gives null.
            var clientViewName = id > 0 && _clientViews != null && _clientViews.TryGetValue(id, out string name) ? name : null;
            return id == default ? ServerResources.Strings.Texts.ClientViewNameSystem : clientViewName;
        }

        internal ClientViewInfo GetClientViewInfo(int id)
        {
            return id <= 0 || _clientViewsDictionary == null || !_clientViewsDictionary.TryGetValue(id, out ClientViewInfo info) ? null : info;
        }

        public SimpleParameterGroup GetParameterGroup(string tableName)
        {
            // The name is lower-cased as in the index, so "Orders" and "orders" find the same
            // group; a null name throws.
            return _parameterGroupsByTable.TryGetValue(tableName.ToLowerInvariant(), out SimpleParameterGroup group) ? group : null;
        }

        public SimpleParameterGroup GetParameterGroup(int pk)
        {
            return _parameterGroupsByID.TryGetValue(pk, out SimpleParameterGroup group) ? group : null;
        }

        public List<SimpleParameterGroup> GetParameterGroups(Predicate<SimpleParameterGroup> fn)
        {
            return _parameterGroups.FindAll(fn);
        }

        public SimpleParameter GetParameter(int pk)
        {
            return _parameterByID.TryGetValue(pk, out SimpleParameter parameter) ? parameter : null;
        }

        public List<SimpleParameter> GetParameters(Predicate<SimpleParameter> fn)
        {
            return _parameters.FindAll(fn);
        }

        internal void RaiseRequestComplete(RequestInfo requestInfo)
        {
            // Does nothing when no handler is attached.
            RequestComplete?.Invoke(this, requestInfo);
        }

        internal static string GetServerAddress(ref CommunicationMode communication, ref string server)
        {
            // Parses the server text with fixed defaults. The server argument is overwritten with
            // the resolved address, the communication mode is overwritten only when the text
            // specifies one, and the returned name with instance becomes ServerName.
            var address = ServiceManager.AnalyzeAddress(
                server,
                "App",
                21321,
                true);

            server = address.Address;

            if (address.Communication.HasValue)
            {
                communication = address.Communication.Value;
            }

            return address.ServerNameWithInstance;
        }

        private void CreateService(
            string serverName,
            string userName,
            CommunicationMode communication,
            DataSerializerAlgorithm dataSerializer,
            CompressionAlgorithm compression)
        {
            // After this call serverName holds the resolved address, which is what the client
            // settings below receive.
            ServerName = GetServerAddress(ref communication, ref serverName);

            // Passes 10 as the default for the ThrottlingDelay setting in the entry assembly's
            // configuration.
            var throttlingDelay = new ConfigurationManagerHelper(Assembly.GetEntryAssembly()).GetInt32Setting("ThrottlingDelay", 10);

            // The only use of userName here is whether it is null.
            var serverSettings = new ClientSettings(
                serverName,
                communication,
                dataSerializer,
                compression,
                DateTimeKind.Unspecified,
                DateTimeKind.Unspecified,
                null,
                null,
                userName == null,
                serverName,
                throttlingDelay);
            _service = ServiceManager.Create<ProfilerClient>(serverSettings);
            _service.Channel.OperationTimeout = ServiceTimeouts.Short;

            // The handler is attached before registration runs, so notifications from then on
            // reach RequestComplete.
            _service.OnRequestComplete += (sender, request) =>
            {
                RaiseRequestComplete(request);
            };
        }
    }
}
