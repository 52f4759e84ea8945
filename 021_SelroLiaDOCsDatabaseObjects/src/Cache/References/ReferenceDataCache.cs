/*
 * Holds the caches and gateways for reference data, each created on first use and reused
 * afterwards. The parameter groups cache gets the provider given at construction. Design contexts
 * gateways are kept per reference id in a concurrent dictionary. Structure types and applicability
 * gateways are built from the first gateway passed in and returned as they are on later calls,
 * whatever gateway is passed then. TempObjects is a settable list that the cache neither fills nor
 * reads.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;

namespace SelroLia.DOCs.DatabaseObjects.Cache.References
{
    public sealed class ReferenceDataCache
    {
        private ObjectAccessesCache _objectAccesses;
        private ObjectAccessCommandsCache _objectAccessCommands;
        private StructureTypesGateway _structureTypesGateway;
        private ApplicabilityGateway _applicabilityGateway;
        /// <summary>
        /// Stays null with the parameterless constructor, which lets ObjectParameterGroupsCache
        /// fall back to its default provider.
        /// </summary>
        private readonly IObjectParameterGroupsProvider _parameterGroupsProvider;
        private ObjectParameterGroupsCache _parameterGroups;
        private readonly ConcurrentDictionary<Int32, DesignContextsGateway> _designContextGatewayDictionary = new ConcurrentDictionary<Int32, DesignContextsGateway>();

        public ReferenceDataCache()
        {
        }

        public ReferenceDataCache(IObjectParameterGroupsProvider parameterGroupsProvider)
        {
            _parameterGroupsProvider = parameterGroupsProvider;
        }

        public ObjectAccessesCache ObjectAccesses
        {
            get
            {
                return _objectAccesses ?? (_objectAccesses = new ObjectAccessesCache());
            }
        }

        public ObjectAccessCommandsCache ObjectAccessCommands
        {
            get
            {
                return _objectAccessCommands ?? (_objectAccessCommands = new ObjectAccessCommandsCache());
            }
        }

        public ObjectParameterGroupsCache ParameterGroups
        {
            get
            {
                // Created once, so a provider passed at construction takes effect only through
                // this first creation.
                return _parameterGroups ?? (_parameterGroups = new ObjectParameterGroupsCache(_parameterGroupsProvider));
            }
        }

        internal List<TempImportObject> TempObjects { get; set; }

        public DesignContextsGateway GetDesignContextsGateway(Gateway gateway, Int32 referenceId)
        {
            if (gateway == null)
            {
                throw new ArgumentNullException(nameof(gateway));
            }
            // The new gateway is built before the lookup, but if referenceId is already present
            // the instance stored earlier is returned.
            return _designContextGatewayDictionary.GetOrAdd(referenceId, new DesignContextsGateway(gateway, referenceId));
        }

        public StructureTypesGateway GetStructureTypesGateway(Gateway gateway)
        {
            if (gateway == null)
            {
                throw new ArgumentNullException(nameof(gateway));
            }
            // The null check runs even when a gateway is already cached, so a null argument still
            // throws then.
            return _structureTypesGateway ?? (_structureTypesGateway = new StructureTypesGateway(gateway));
        }

        public ApplicabilityGateway GetApplicabilityGateway(Gateway gateway)
        {
            if (gateway == null)
            {
                throw new ArgumentNullException(nameof(gateway));
            }
            return _applicabilityGateway ?? (_applicabilityGateway = new ApplicabilityGateway(gateway));
        }
    }
}
