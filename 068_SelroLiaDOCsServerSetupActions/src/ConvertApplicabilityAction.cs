/*
 * Turns each live record of the applicability-in-products reference into zero or more new records
 * added to the same reference group. Records whose master and slave are both undeleted are wrapped
 * as ApplicabilityDataObject with one shared context. ProductDataCreator yields product data per
 * record, and ApplicabilityDataCreator builds one new record per item. New records are added in
 * batches bounded by the database's rows-per-insert limit. GUIDs the context collects as not
 * converted are logged at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Contexts;
using SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Creators;
using SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.DataObjects;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    class ConvertApplicabilityAction : SetupAction
    {
        public override string ActionComment => ServerResources.Strings.Texts.ConvertApplicabilityActionText;

        protected override void Run(DatabaseSession session)
        {
            ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(Database, DefaultSession);
            ClassesGateway classesGateway = new ClassesGateway(Database, DefaultSession);

            ParameterGroup applicabilityInProductGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.ApplicabilityInProducts);
            if (applicabilityInProductGroup == null)
                return;

            var referenceGateway = new ReferenceGateway(parameterGroupsGateway, applicabilityInProductGroup);
            var convertApplicabilityContext = new ConvertApplicabilityContext(applicabilityInProductGroup, parameterGroupsGateway, classesGateway);

            var applicabilityDataObjects = ReadDataObjectCollection(referenceGateway, applicabilityInProductGroup, convertApplicabilityContext.ApplicabilityObjectContext);

            // With no source records there is no product data to create and nothing to insert or
            // log.
            if (applicabilityDataObjects.Count == 0)
                return;

            var productDataCreator = new ProductDataCreator(referenceGateway, convertApplicabilityContext);
            // Records are grouped by ReferenceGuid, so three records with reference A and one with
            // B give two entries: A with three object GUIDs and B with one.
            var referenceDataLoader = new ReferenceDataLoader(applicabilityDataObjects.GroupBy(o => o.ReferenceGuid)
                                                                 .ToDictionary(gr => gr.Key, gr => gr.Select(o=> o.ObjectGuid)),
                                                               referenceGateway);
            var applicabilityDataCreator = new ApplicabilityDataCreator(convertApplicabilityContext, productDataCreator, referenceDataLoader);
            // The capacity is only a hint: each source record adds as many new records as
            // CreateProductData returns, possibly none.
            var newDataObjects = new ReferenceDataObjectCollection(applicabilityDataObjects.Count);

            foreach (var dataObject in applicabilityDataObjects)
            {
                foreach (var productData in productDataCreator.CreateProductData(dataObject))
                {
                    var newDataObject = applicabilityDataCreator.CreateNewDataObject(dataObject, productData);
                    newDataObjects.Add(newDataObject.DataObject);
                }
            }

            // Each chunk is copied into a fresh collection and written with its own AddRecords
            // call, keeping each insert within MaxRowsPerInsert rows.
            foreach (var dataObjectChunck in newDataObjects.SplitBySegments(Database.Features.MaxRowsPerInsert))
            {
                var addition = new ReferenceDataObjectCollection();
                foreach (var dataObject in dataObjectChunck)
                    addition.Add(dataObject);

                referenceGateway.AddRecords(addition);
            }

            WriteToLog(convertApplicabilityContext.NotConvertedData);
        }

        /// <summary>
        /// Selects GUIDs of records with neither side deleted, loads the full records for them, and
        /// wraps each with the given context, keeping the loaded order.
        /// </summary>
        private static List<ApplicabilityDataObject> ReadDataObjectCollection(ReferenceGateway referenceGateway, ParameterGroup applicabilityInProductGroup, ApplicabilityObjectContext context)
        {
            var query = SelectQueryBuilder.Create(applicabilityInProductGroup, referenceGateway.Database)
                                .AddField(SystemFields.ObjectGuid)
                                .WithTerm(SystemFields.HaveMasterDeleted, OperationType.Equal, 0)
                                .WithTerm(SystemFields.HaveSlaveDeleted, OperationType.Equal, 0);
            
            var listGuids = query.Get<List<Guid>>();

            List<ReferenceDataObject> objects = (List<ReferenceDataObject>)referenceGateway.GetRecords(listGuids, new DataLoadSettings(applicabilityInProductGroup)).GetObjects();

            List<ApplicabilityDataObject> dataObjectCollection = new List<ApplicabilityDataObject>(objects.Count);
            foreach (var obj in objects)
                dataObjectCollection.Add(new ApplicabilityDataObject(obj, context));

            return dataObjectCollection;
        }

        /// <summary>
        /// Writes nothing for an empty list; otherwise logs one Info entry holding a header line
        /// followed by one GUID per line.
        /// </summary>
        private void WriteToLog(List<Guid> notConvertedData)
        {
            if (notConvertedData.IsEmpty())
                return;

            var builder = CacheStringBuilder.GetBuilder();
            builder.AppendLine(Resources.Strings.Messages.NotConvertedApplicabilityDataText);
            foreach (var guid in notConvertedData)
                builder.AppendLine(guid.ToString());
            DatabaseAction.ActionLogger.Info(builder.GetString());
        }
    }
}
