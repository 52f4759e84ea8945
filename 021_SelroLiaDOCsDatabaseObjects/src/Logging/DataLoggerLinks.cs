/*
 * Writes data-log records for created, updated and deleted hierarchy links. Each method takes a
 * batch of link tuples, groups them by the log table name from each tuple's parameter group, and
 * builds records with the builder that matches the action. It then writes each group's records in
 * one call through a writer bound to that table. A null batch writes nothing. Create and delete
 * builders may return several records per link, while the update builder returns exactly one.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Logging.Builders.DataLog;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;


namespace SelroLia.DOCs.DatabaseObjects.Logging;

internal class DataLoggerLinks : IDataLoggerLinks
{
    public void LogEventCreateLinks(IEnumerable<(DataLogContext Context, ReferenceDataObject ReferenceObject,
        ReferenceDataObject LinkedObject, HierarchyLinkData LinkData)> createdLinks)
    {
        // A null batch is skipped. An empty batch produces no groups, so nothing is written either
        // way.
        if (createdLinks == null)
        {
            return;
        }

        // Grouping by table gives one writer and one write call per distinct log table. For
        // example, five links spread over two tables lead to two write calls.
        foreach (var group in createdLinks.GroupBy(o => o.Context.ParameterGroup.LogDataTableName))
        {
            // The capacity is the number of links in the group. Because the create builder can
            // return several records per link, the list may grow past it.
            List<LogRecordBaseData> logRecords = new(group.Count());

            foreach ((DataLogContext context, ReferenceDataObject referenceObject, ReferenceDataObject linkedObject,
                         HierarchyLinkData linkData) in group)
            {
                logRecords.AddRange(BuilderDataLogCreateLink.Build(context, referenceObject, linkedObject, linkData));
            }

            // The writer is built from the group key, so every record in this batch goes to the
            // same table.
            WriterDataLogRecord logWriter = new(group.Key);
            logWriter.WriteLogRecords(logRecords);
        }
    }

    public void LogEventUpdateLinks(IEnumerable<(DataLogContext Context, ReferenceDataObject ReferenceObject,
        ReferenceDataObject LinkedObject, HierarchyLinkData PrevLinkData, HierarchyLinkData LinkData,
        ParameterGroup PrevParams)> updatedLinks)
    {
        if (updatedLinks == null)
        {
            return;
        }

        foreach (var group in updatedLinks.GroupBy(o => o.Context.ParameterGroup.LogDataTableName))
        {
            List<LogRecordBaseData> logRecords = new(group.Count());

            foreach ((DataLogContext context, ReferenceDataObject referenceObject, ReferenceDataObject linkedObject,
                         HierarchyLinkData prevLinkData, HierarchyLinkData linkData, ParameterGroup prevParams) obj in group)
            {
                // Each updated link yields one record, built from the previous and current link
                // data together with the previous parameter group.
                logRecords.Add(BuilderDataLogUpdateLink.Build(obj.context,
                    obj.referenceObject,
                    obj.linkedObject,
                    obj.prevLinkData,
                    obj.linkData, obj.prevParams));
            }

            WriterDataLogRecord logWriter = new(group.Key);
            logWriter.WriteLogRecords(logRecords);
        }
    }

    public void LogEventDeleteLinks(IEnumerable<(DataLogContext Context, ReferenceDataObject ReferenceObject,
        ReferenceDataObject LinkedObject, HierarchyLinkData LinkData)> deletedLinks)
    {
        if (deletedLinks == null)
        {
            return;
        }

        foreach (var group in deletedLinks.GroupBy(o => o.Context.ParameterGroup.LogDataTableName))
        {
            List<LogRecordBaseData> logRecords = new(group.Count());

            foreach ((DataLogContext context, ReferenceDataObject referenceObject, ReferenceDataObject linkedObject,
                         HierarchyLinkData linkData) in group)
            {
                // As with creation, AddRange is used because the delete builder returns a sequence
                // of records for one link.
                logRecords.AddRange(BuilderDataLogDeleteLink.Build(context, referenceObject, linkedObject, linkData));
            }

            WriterDataLogRecord logWriter = new(group.Key);
            logWriter.WriteLogRecords(logRecords);
        }
    }
}
