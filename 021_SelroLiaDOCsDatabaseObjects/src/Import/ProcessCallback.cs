/*
 * Callback that receives failed objects keyed by object, the reference gateway, object names with
 * their part type, and imported ids grouped by integer key.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
    public delegate void ProcessCallback(Dictionary<object, FailedObjectDescription> failedObjects, ReferenceGateway referenceGateway, ObjectNameCollection objectNames, ImportPartObjectNames objectNamesType, Dictionary<int, List<int>> importedObjects);
}
