/*
 * Describes one saved settings record. It holds a Guid and name, a view flag, the group and object
 * ids it refers to, and application, interface and context strings. It also carries configuration
 * and default-configuration Guid lists with a use type, a folder Guid, a data string, an access
 * type and a list of user Guids. The three Guid lists are private, filled through internal
 * accessors, and read by callers through read-only views made in the constructor. ToString renders
 * "[guid] name".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

using SelroLia.DOCs.Model.Configuration;

namespace SelroLia.DOCs.Model.DataExchange
{
    public sealed class DataExchangeSettings
    {
        private readonly List<Guid> _configurations = new List<Guid>();
        private readonly List<Guid> _defaultConfigurations = new List<Guid>();
        private readonly List<Guid> _users = new List<Guid>();

        internal DataExchangeSettings()
        {
            this.Configurations = _configurations.AsReadOnly();
            this.DefaultConfigurations = _defaultConfigurations.AsReadOnly();
            this.Users = _users.AsReadOnly();
        }

        public Guid Guid { get; internal set; }

        public string Name { get; internal set; }

        public bool IsView { get; internal set; }

        public int GroupId { get; internal set; }

        public int ObjectId { get; internal set; }

        public string Application { get; internal set; }

        public string Interface { get; internal set; }

        public string Context { get; internal set; }

        public ReadOnlyCollection<Guid> Configurations { get; }

        public ConfigurationUseType ConfigurationUseType { get; internal set; }

        public ReadOnlyCollection<Guid> DefaultConfigurations { get; }

        public Guid FolderGuid { get; internal set; }

        public string Data { get; internal set; }

        public SettingsViewAccessType AccessType { get; internal set; }

        public ReadOnlyCollection<Guid> Users { get; }

        public override string ToString()
        {
            return $"[{Guid}] {Name}";
        }

        /// <summary>
        /// This and the two accessors below return the backing lists themselves, so the loader's
        /// additions appear in the matching read-only properties.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<Guid> GetConfigurations()
        {
            return _configurations;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<Guid> GetDefaultConfigurations()
        {
            return _defaultConfigurations;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<Guid> GetUsers()
        {
            return _users;
        }
    }
}
