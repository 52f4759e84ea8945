/*
 * Turns the serializer and compression algorithms configured for a server into the set it offers,
 * and fills in defaults when none are given. For WCF the serializer list is only deduplicated,
 * with XmlFxc as the fallback. For every other mode, XmlFxc and None are rewritten to that mode's
 * default from DataSerializerManager.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.DataSerializers;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.RPC.Server
{
    internal static class ServerAlgorithmManager
    {
        public static IReadOnlyCollection<DataSerializerAlgorithm> GetDataSerializerAlgorithms(CommunicationMode communicationMode, IEnumerable<DataSerializerAlgorithm> algorithms)
        {
            if (communicationMode == CommunicationMode.WCF)
            {
                if (algorithms.IsNullOrEmpty())
                    return new DataSerializerAlgorithm[] { DataSerializerAlgorithm.XmlFxc };
                var set = new HashSet<DataSerializerAlgorithm>(algorithms);
                return set;
            }
            else
            {
                if (algorithms.IsNullOrEmpty())
                    return new DataSerializerAlgorithm[] { DataSerializerManager.GetDefaultDataSerializerAlgorithm(communicationMode) };
                var set = new HashSet<DataSerializerAlgorithm>(algorithms);
                // XmlFxc is swapped for the mode's default, and the set absorbs duplicates: a
                // non-WCF list {XmlFxc, None} ends as a single entry, the default.
                if (set.Contains(DataSerializerAlgorithm.XmlFxc))
                {
                    set.Remove(DataSerializerAlgorithm.XmlFxc);
                    set.Add(DataSerializerManager.GetDefaultDataSerializerAlgorithm(communicationMode));
                }
                // None (no algorithm chosen) is the mode's default, as a client takes it
                // (DataSerializerManager.SelectDataSerializerAlgorithm).
                if (set.Remove(DataSerializerAlgorithm.None))
                    set.Add(DataSerializerManager.GetDefaultDataSerializerAlgorithm(communicationMode));
                return set;
            }
        }

        public static IReadOnlyCollection<CompressionAlgorithm> GetCompressionAlgorithms(IEnumerable<CompressionAlgorithm> algorithms)
        {
            // A non-empty list goes through TakeReadOnlyCollection as is; an empty one falls back
            // to one entry holding the enum's zero value.
            if (!algorithms.IsNullOrEmpty())
                return algorithms.TakeReadOnlyCollection();
            return new CompressionAlgorithm[] { default(CompressionAlgorithm) };
        }
    }
}
