using System;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Import;

namespace SelroLia.DOCs.Converter.Actions
{
    /// <summary>
    /// Imports the old database's documents that go into the nomenclature as objects of the
    /// destination group, as the reference objects import does for any group.
    /// </summary>
    class ImportNomenclatureObjectsAction : ImportRefrenceObjectsAction
    {
        public ImportNomenclatureObjectsAction(DatabaseGateway sourceDatabase, int sourceRefrence, Guid sourceGroupGuid, string caption, ImportContext context, bool objectAccess, Guid destinationGroupGuid, int multiDestination) :
            base(sourceDatabase, sourceRefrence, sourceGroupGuid, caption, context, objectAccess, destinationGroupGuid, multiDestination)
        {
        }
    }
}
