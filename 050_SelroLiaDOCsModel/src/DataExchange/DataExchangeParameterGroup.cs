/*
 * Describes one parameter group of a data exchange file. It holds the group's table, caption,
 * type, visibility, icon, many feature flags, link settings and stage and signing options. It also
 * owns five collections: parameters, indexes, signature types, event handlers and user events.
 * Scalar values are set through internal setters while reading. The collections are private lists
 * filled through the Get* accessors and exposed as read-only wrappers made in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.DataExchange
{
    public sealed class DataExchangeParameterGroup : DataExchangeKeyObject, IDataExchangeObjectWithIcon
    {
        private readonly List<DataExchangeParameterInfo> _parameters = new List<DataExchangeParameterInfo>();
        private readonly List<DataExchangeIndex> _indexes = new List<DataExchangeIndex>();
        private readonly List<DataExchangeSignatureType> _signatureTypes = new List<DataExchangeSignatureType>();
        private readonly List<DataExchangeParameterGroupEventHandler> _eventHandlers = new List<DataExchangeParameterGroupEventHandler>();
        private readonly List<DataExchangeParameterGroupEvent> _userEvents = new List<DataExchangeParameterGroupEvent>();

        /// <summary>
        /// Each wrapper is created once over its live list, so items the loader adds later through
        /// the accessors show through the public properties.
        /// </summary>
        internal DataExchangeParameterGroup()
        {
            this.Parameters = _parameters.AsReadOnly();
            this.Indexes = _indexes.AsReadOnly();
            this.SignatureTypes = _signatureTypes.AsReadOnly();
            this.EventHandlers = _eventHandlers.AsReadOnly();
            this.UserEvents = _userEvents.AsReadOnly();
        }

        public ReadOnlyCollection<DataExchangeParameterInfo> Parameters { get; }

        public ReadOnlyCollection<DataExchangeIndex> Indexes { get; }

        public string TableName { get; internal set; }

        public bool LogData { get; internal set; }

        public bool SupportsRevisions { get; internal set; }

        public bool SupportsExtendedParameters { get; internal set; }

        public string Caption { get; internal set; }

        public int MasterGroupId { get; internal set; }

        public int SlaveGroupId { get; internal set; }

        public ParameterGroupType GroupType { get; internal set; }

        public ParameterGroupVisibility Visibility { get; internal set; }

        /// <summary>
        /// The property hands out the stored array reference, so a caller that changes its bytes
        /// changes the group's icon data too.
        /// </summary>
        public byte[] Icon { get; internal set; }

        public string Description { get; internal set; }

        public int DefaultParameterId { get; internal set; }
        public ReferenceHierarchyType HierarchyType { get; internal set; }

        public bool SupportsClasses { get; internal set; }

        public bool SupportsDesktop { get; internal set; }

        public bool SupportsRecycleBin { get; internal set; }

        public bool SupportsSystemObjects { get; internal set; }

        /// <summary>
        /// CheckAccess is an int, not a flag like the neighbouring Supports* properties, and
        /// defaults to 0 when never set.
        /// </summary>
        public int CheckAccess { get; internal set; }

        public bool SupportsEncryption { get; internal set; }

        public bool SupportsPrototype { get; internal set; }
        public LinkType LinkType { get; internal set; }

        public LinkVisibility LinkVisibility { get; internal set; }

        public bool SupportsOrder { get; internal set; }

        public bool SupportsMandatoryAccess { get; internal set; }

        public bool SupportsOwner { get; internal set; }
        public SystemObjectType SystemType { get; internal set; }

        public bool SupportsSignature { get; internal set; }

        public bool UseAllSignatureTypes { get; internal set; }

        /// <summary>
        /// Filled through GetSignatureTypes; UseAllSignatureTypes is stored separately, and nothing
        /// in this class ties the two together.
        /// </summary>
        public ReadOnlyCollection<DataExchangeSignatureType> SignatureTypes { get; }

        public string SigningParametersData { get; internal set; }

        public int PrivateFolderPrototypeId { get; internal set; }

        public bool SupportsStages { get; internal set; }
        public int UniqueIndexId { get; internal set; }

        public int SchemeId { get; internal set; }

        public int DefaultStageId { get; internal set; }

        public ReadOnlyCollection<DataExchangeParameterGroupEventHandler> EventHandlers { get; }

        public ReadOnlyCollection<DataExchangeParameterGroupEvent> UserEvents { get; }

        public bool DoubleDirectionLink { get; internal set; }

        public string UserControl { get; internal set; }

        public string AuthorAccessGroup { get; internal set; }

        public string SelectionPath { get; internal set; }

        public bool CanChangeClass { get; internal set; }

        public bool SupportsConfigurationSettings { get; internal set; }

        public bool SupportsDesignContexts { get; internal set; }

        public bool SupportsActivityDates { get; internal set; }
        public bool SupportsApplicability { get; internal set; }

        public string SearchQueryLinkFilter { get; internal set; }
        public string SearchQueryLinkPathToFilter { get; internal set; }

        public bool SupportsObjectsInstances { get; internal set; }
        public DataExchangeInstancesGroupInfo ObjectsInstances { get; internal set; }
        public bool IsObjectsInstancesImpl { get; internal set; }

        /// <summary>
        /// Stays Guid.Empty when the reader never assigns it.
        /// </summary>
        public Guid Configurator { get; internal set; }

        public bool TableNameGenerated { get; internal set; }

        public int DefaultAccessLevel { get; internal set; }

        public string ObjectFormat { get; internal set; }

        public string RevisionNamingRule { get; internal set; }

        public LinkRequired LinkRequired { get; internal set; }

        public bool IsAsymmetricLink { get; internal set; }

        /// <summary>
        /// Sealed so derived types cannot change the display text. For Id 12, a Guid g and Caption
        /// "Docs" it yields "[12:g] Docs"; a null Caption leaves nothing after the space.
        /// </summary>
        public sealed override string ToString()
        {
            return String.Format("[{0}:{1}] {2}", Id, Guid, Caption);
        }

        /// <summary>
        /// This and the accessors below return the backing lists themselves, not copies, so the
        /// loader's additions are what the read-only properties expose.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<DataExchangeParameterInfo> GetParameters()
        {
            return _parameters;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<DataExchangeIndex> GetIndexes()
        {
            return _indexes;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<DataExchangeSignatureType> GetSignatureTypes()
        {
            return _signatureTypes;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<DataExchangeParameterGroupEventHandler> GetEventHandlers()
        {
            return _eventHandlers;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<DataExchangeParameterGroupEvent> GetUserEvents()
        {
            return _userEvents;
        }
    }
}
