/*
 * Runs the base reference-object import with the same constructor arguments and overrides only the
 * additional-parameter step.
 */
using System;
using System.Data.Common;
using static SelroLia.DOCs.Converter.Legacy.LegacyGroups;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Import;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.Converter.Actions
{
    class ImportTechnologicalInstructions : ImportRefrenceObjectsAction
    {
        public ImportTechnologicalInstructions(DatabaseGateway sourceDatabase, int sourceRefrence, Guid sourceGroupGuid, string caption, SelroLia.DOCs.DatabaseObjects.Import.ImportContext context, bool objectAccess, Guid destinationGroupGuid, int multiDestination) :
            base(sourceDatabase, sourceRefrence, sourceGroupGuid, caption, context, objectAccess, destinationGroupGuid, multiDestination)
        { }
        protected override int SetObjectAdditionalParameters(
            System.Data.Common.DbDataReader Refsreader, LegacyGroup SourceGroup, 
            GroupDocs11 ParPlaces, ReferenceGateway referenceGateway, 
            ParameterGroupCollection groups, System.Collections.Generic.List<ReferenceDataObject> dataObjects, ReferenceDataObject dataObject,
            ReferenceClassesInfo classes,
            int NewGroupId, int defaultGroupclassID, int OldGroupID, ParameterGroup PG, bool raiseMessage)
        {
            // This returns 0 without reading the row, the groups or the data object, so each
            // imported object keeps only what the base class sets on it.
            return 0;
        }
    }
}
