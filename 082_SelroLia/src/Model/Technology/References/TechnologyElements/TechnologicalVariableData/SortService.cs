/*
 * Applies ordering numbers to variable-data objects: Sort opens a
 * TechnologicalVariableDataReference on the stored connection, then passes each key's core object
 * and its number to SetObjectsOrder.
 */
namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalVariableData
{
    using System.Collections.Generic;
    using SelroLia.DOCs.Model;
    using SelroLia.DOCs.Model.References;
    using SelroLia.DOCs.Model.References.Nomenclature;
    using SelroLia.DOCs.Model.References.References;
    using SelroLia.DOCs.Model.Search;
    using SelroLia.Model.Technology.AdditionalData;
    using SelroLia.Model.Technology.Common.Interfaces;
    using SelroLia.Model.Technology.References.TechnologyElements.Common.Interfaces;
    using SelroLia.Technology.ClassificationAdapters.References.Processes;
    using SelroLia.Technology.ClassificationAdapters.Referneces.Core;

    internal class SortService : ISortService
    {
        private readonly ServerConnection _connection;

        public SortService(ServerConnection connection) => _connection = connection;

        public void Sort(IDictionary<IVariableDataObject, int> pairs)
        {
            var reference = new TechnologicalVariableDataReference(_connection);

            foreach (var pair in pairs)
            {
                var coreObject = pair.Key.GetCoreObject();
                // A null core object ends the whole call. Pairs already visited keep their new
                // order, and later ones are not touched. Pairs are visited in whatever order the
                // dictionary enumerates them.
                if (coreObject is null) return;
                reference.SetObjectsOrder(coreObject, pair.Value);
            }
        }
    }
}
