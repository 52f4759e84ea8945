/*
 * Returns, through the given ParameterGroupsGateway, the parameter group ids for one reference
 * data object as a HashSet, so each id appears once.
 */
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Gateways;

using System.Collections.Generic;

namespace SelroLia.DOCs.DatabaseObjects.Cache.References
{
    public interface IObjectParameterGroupsProvider
    {
        HashSet<int> GetGroupIds(ParameterGroupsGateway gateway, ReferenceDataObject dataObject);
    }
}
