/*
 * Exposes one shared provider. Its group lookup hands the reference data object straight to the
 * gateway's GetParameterGroupIds and returns that set unchanged, with no caching or filtering of
 * its own.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.Json;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.DatabaseObjects.Cache;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Classes;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using SelroLia.DOCs.NLog.Extensions;

namespace SelroLia.DOCs.DatabaseObjects.Cache.References
{
    internal sealed class DefaultObjectParameterGroupsProvider : IObjectParameterGroupsProvider
    {
        /// <summary>
        /// The private constructor leaves Instance as the only way to get this provider.
        /// </summary>
        private DefaultObjectParameterGroupsProvider()
        {

        }

        public static IObjectParameterGroupsProvider Instance { get; } = new DefaultObjectParameterGroupsProvider();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public HashSet<int> GetGroupIds(ParameterGroupsGateway gateway, ReferenceDataObject dataObject)
        {
            return gateway.GetParameterGroupIds(dataObject);
        }
    }
}
