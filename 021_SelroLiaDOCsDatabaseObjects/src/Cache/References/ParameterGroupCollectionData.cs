/*
 * Pairs a parameter group collection with a flag, computed once at construction by
 * EncryptionManager for the given database platform, telling whether those groups contain
 * encryption parameters.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;

namespace SelroLia.DOCs.DatabaseObjects.Cache.References
{
    public sealed class ParameterGroupCollectionData
    {
        internal ParameterGroupCollectionData(DatabaseServerType platform, ParameterGroupCollection groups)
        {
            // A null collection throws before the encryption check runs.
            Groups = groups ?? throw new ArgumentNullException(nameof(groups));
            Encrypted = EncryptionManager.ContainsEncryptionParameters(platform, groups);
        }

        public ParameterGroupCollection Groups { get; }

        public Boolean Encrypted { get; }
    }
}
