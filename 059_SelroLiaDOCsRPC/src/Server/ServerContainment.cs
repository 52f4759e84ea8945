/*
 * Abstract server host: subclasses do the real start and shutdown, while this base checks the
 * port, runs a discovery publisher and tracks the channel services it hosts. Start checks the
 * port, calls StartCore, then starts the publisher if AddDiscoveryService created one earlier.
 * OnStop, for subclasses to call, stops the publisher and tells each registered channel the host
 * is stopping. Dispose releases both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.DataSerializers;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.RPC.Discovery;
using SelroLia.DOCs.RPC.Services;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.RPC.Server
{
    public abstract class ServerContainment : IDisposable, IDiscoveryServerContainment, IChannelsHolder
    {
        private DiscoveryServer _publisher;
        private List<ChannelService> _instances;
        /// <summary>
        /// Static, so it is shared by every host in the process: each serializer algorithm gets its
        /// SearchMessage preparation once, whichever host sees it first.
        /// </summary>
        private static readonly HashSet<DataSerializerAlgorithm> _dataSerializers = new HashSet<DataSerializerAlgorithm>();


        protected ServerContainment(ServerSettings settings)
        {
            this.Settings = settings ?? throw new ArgumentNullException(nameof(settings));
            foreach (var algorithm in settings.DataSerializerAlgorithms)
            {
                if (_dataSerializers.Add(algorithm))
                    DataSerializerManager.Prepare<SearchMessage>(algorithm);
            }
        }

        public ServerSettings Settings { get; }

        public event EventHandler Closed;
        public event EventHandler Faulted;

        protected void RaiseClosed()
        {
            this.Closed?.Invoke(this, EventArgs.Empty);
        }

        protected void RaiseFaulted()
        {
            this.Faulted?.Invoke(this, EventArgs.Empty);
        }

        public void Start()
        {
            // A port of zero or less skips the busy check.
            if (this.Settings.Port > 0 && Networks.IsTcpPortBusy(this.Settings.Port))
                throw new InvalidOperationException(string.Format(Texts.PortIsBusyOnStartServerFormat, this.Settings.Port));
            this.StartCore();
            // The publisher exists only if a Standard discovery service was added before this
            // call; otherwise nothing is published.
            _publisher?.Start();
        }

        protected abstract void StartCore();

        public abstract Task ShutdownAsync();
        public abstract Task KillAsync();

        /// <summary>Освобождает все связанные ресурсы.</summary>
        public virtual void Dispose()
        {
            if (_instances != null)
            {
                // Only channels that also implement IDisposable are disposed; the list is then
                // dropped, so a later registration starts a new one.
                foreach (var instance in _instances.OfType<IDisposable>())
                {
                    instance.Dispose();
                }

                _instances.Clear();
                _instances = null;
            }
            _publisher?.Dispose();
            _publisher = null;
            GC.SuppressFinalize(this);
        }

        protected void OnStop()
        {
            _publisher?.Stop();
            // The publisher stops first; with no registered channels the loop runs over an empty
            // list.
            foreach (var instance in _instances ?? new List<ChannelService>())
                instance.OnHostStopping();
        }

        public virtual void AddLogger(Action<String> logMethod)
        {

        }

        void IDiscoveryServerContainment.AddDiscoveryService(ServiceConfiguration service)
        {
            // Services with any other NetworkDiscovery mode are ignored; the first Standard one
            // creates the publisher and the rest share it.
            if (service.NetworkDiscovery != NetworkDiscoveryMode.Standard)
                return;
            var message = DiscoveryServiceCreator.DataFromService(service);
            var publisher = _publisher = _publisher ?? new DiscoveryServer();
            publisher.AddService(message);
        }

        void IChannelsHolder.RegisterChannelInstance(ChannelService channel)
        {
            if (_instances == null)
            {
                _instances = new List<ChannelService>();
            }
            _instances.Add(channel);
        }
    }
}
