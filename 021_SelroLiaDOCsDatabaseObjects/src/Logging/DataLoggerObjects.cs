/*
 * Turns add, update, delete and version-delete events on reference objects into data-log records
 * and hands them to a WriterDataLogRecord created for the table named by the context's parameter
 * group. Batch methods group their input by LogDataTableName, so each distinct table gets one
 * writer and one WriteLogRecords call. Add and update events expand into a main record plus
 * parent-link, signature and child-link records built by the private helpers. Those helpers return
 * nothing when LogData is off or, for links, when the hierarchy type is not Simple. An object
 * restored from Deleted to Modified is logged through the single-object add path, which writes at
 * once instead of joining the caller's batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.DatabaseObjects.Logging;

internal class DataLoggerObjects : IDataLoggerObjects
{
    public void LogEventAddRecord(
        DataLogContext context,
        Objects.Database.ReferenceObjectDescription referenceObject,
        bool parentExists = false)
    {
        // Logging is switched on per parameter group; when LogData is false nothing is built or
        // written.
        if (!context.ParameterGroup.LogData)
            return;

        var logRecords = FillAddedObject(context, referenceObject, parentExists);

        // One writer bound to the group's table, so all records for this object go out in a single
        // WriteLogRecords call.
        WriterDataLogRecord writer = new(context.ParameterGroup.LogDataTableName);
        writer.WriteLogRecords(logRecords);
    }

    public void LogEventAddRecords(
        IEnumerable<(DataLogContext context, Objects.Database.ReferenceObjectDescription addedObject)> addedObjects)
    {
        if (addedObjects is null)
            return;

        // Items are grouped by target table, so objects sharing a table are written together; for
        // example, items on tables T1, T1, T2 give two writes, the T1 write holding both objects'
        // records. Unlike the single-object overload, LogData is not checked here, so a create
        // record is built for every item, and only the link and signature parts are dropped by
        // their own checks.
        foreach (var groups in addedObjects.GroupBy(o => o.context.ParameterGroup.LogDataTableName))
        {
            // The capacity hint is the count of all input items, not of this group.
            var logRecords = new List<LogRecordBaseData>(addedObjects.Count());

            foreach (var restored in groups)
                logRecords.AddRange(FillAddedObject(restored.context, restored.addedObject));

            WriterDataLogRecord writer = new(groups.Key);
            writer.WriteLogRecords(logRecords);
        }
    }

    /// <summary>
    /// Builds the records in a fixed order: the create record, then the parent link unless
    /// parentExist is set, then signatures with no previous state, then child links.
    /// </summary>
    private static List<LogRecordBaseData> FillAddedObject(
        DataLogContext context,
        Objects.Database.ReferenceObjectDescription referenceObject,
        bool parentExist = false)
    {
        List<LogRecordBaseData> logRecords = new(1)
        {
            Builders.DataLog.BuilderDataLogCreateData.Build(context, referenceObject),
        };

        if (!parentExist) // Считаем, если родительский документ уже существует, то изменений нет.
            logRecords.AddRange(LogParentChanged(context, prevObject: null, referenceObject));

        // prevObject is null because the object had no earlier state before being added.
        logRecords.AddRange(LogSignaturesChanged(context, prevObject: null, referenceObject));
        logRecords.AddRange(LogChildChanged(context, referenceObject));

        return logRecords;
    }

    public void LogEventUpdateRecord(
        DataLogContext context,
        Objects.Database.ReferenceObjectDescription prevObject,
        Objects.Database.ReferenceObjectDescription currentObject,
        bool updateFromImport)
    {
        if (!context.ParameterGroup.LogData)
            return;

        // parentExists keeps its default of false here and only matters if the object turns out to
        // be restored.
        var logRecords = FillUpdatedObject(context, prevObject, currentObject, updateFromImport: updateFromImport);

        WriterDataLogRecord writer = new(context.ParameterGroup.LogDataTableName);
        writer.WriteLogRecords(logRecords);
    }

    public void LogEventUpdateRecords(
        IEnumerable<(DataLogContext context,
        Objects.Database.ReferenceObjectDescription prevObject,
        Objects.Database.ReferenceObjectDescription currentObject,
        bool existingRecordHasParents)> updatedObjects, bool updateFromImport)
    {
        if (updatedObjects is null)
            return;

        // Each tuple's existingRecordHasParents becomes parentExists in FillUpdatedObject, which
        // uses it only when that object is restored.
        foreach (var groups in updatedObjects.GroupBy(o => o.context.ParameterGroup.LogDataTableName))
        {
            var logRecords = new List<LogRecordBaseData>(updatedObjects.Count());

            foreach (var restored in groups)
                logRecords.AddRange(FillUpdatedObject(
                    restored.context,
                    restored.prevObject,
                    restored.currentObject, restored.existingRecordHasParents, updateFromImport));

            WriterDataLogRecord writer = new(groups.Key);
            writer.WriteLogRecords(logRecords);
        }
    }

    private List<LogRecordBaseData> FillUpdatedObject(
        DataLogContext context,
        Objects.Database.ReferenceObjectDescription prevObject,
        Objects.Database.ReferenceObjectDescription currentObject,
        bool parentExists = false,
        bool updateFromImport = false)
    {
        List<LogRecordBaseData> logRecords = new(1);

        // Parent link changes are collected first, so they come before the update record in the
        // output.
        logRecords.AddRange(LogParentChanged(context, prevObject, currentObject));

        // Если статус изменился с Удалён → Существует, считаем, что это AddRecord
        bool objectWasRestored = prevObject.ObjectState == Data.ReferenceDataObject.States.Deleted &&
                                 currentObject.ObjectState == Data.ReferenceDataObject.States.Modified;
        // A restored object is logged as an add through LogEventAddRecord, which writes its
        // records to the table on its own. Those records are not in the returned list, so in a
        // batch they reach the log before the batch's own write.
        if (objectWasRestored)
            LogEventAddRecord(context, currentObject, parentExists);

        // The update record is always built but is kept only when it carries something.
        var logRecordUpdateObject = Builders.DataLog.BuilderDataLogUpdateData.Build(context, prevObject, currentObject, updateFromImport);

        var nullableSignatures = (currentObject.Signatures?.Count > 0 || prevObject.Signatures?.Count > 0);
        // Kept when the record is non-empty, its description reports changes, or either version
        // has at least one signature. It is dropped for a restored object, whose add record
        // replaces it. Description must be an ObjectUpdateXMLDescription, or the cast throws
        // InvalidCastException. With both Signatures null, the ?. comparisons give false.
        if ((!logRecordUpdateObject.IsEmpty || ((ObjectUpdateXMLDescription)logRecordUpdateObject.Description).HasChanges || nullableSignatures)
            && !objectWasRestored)
        {
            logRecords.Add(logRecordUpdateObject);
        }

        logRecords.AddRange(LogSignaturesChanged(context, prevObject, currentObject));

        // Children are diffed only when either version has some; with none on either side, no
        // child link is logged.
        if (prevObject.Child.Count > 0 || currentObject.Child.Count > 0)
            logRecords.AddRange(LogChildChanged(context, prevObject, currentObject));

        return logRecords;
    }

    public void LogEventDeleteRecords(
        IEnumerable<(DataLogContext context, Data.ReferenceDataObject deletedObject)> deletedObjects)
    {
        if (deletedObjects is null)
            return;

        // Deletes record one entry per ReferenceDataObject without any diffing, and LogData is not
        // checked.
        foreach (var groups in deletedObjects.GroupBy(o => o.context.ParameterGroup.LogDataTableName))
        {
            var logRecords = new List<LogRecordBaseData>(groups.Count());

            foreach (var deleted in groups)
                logRecords.Add(Builders.DataLog.BuilderDataLogDeleteData.Build(deleted.context, deleted.deletedObject));

            WriterDataLogRecord writer = new(groups.Key);
            writer.WriteLogRecords(logRecords);
        }
    }

    /// <summary>
    /// Same grouping as the ReferenceDataObject overload, but the builder receives a
    /// ReferenceObjectDescription.
    /// </summary>
    public void LogEventDeleteRecords(
        IEnumerable<(DataLogContext context, Objects.Database.ReferenceObjectDescription deletedObject)> deletedObjects)
    {
        if (deletedObjects is null)
            return;

        foreach (var groups in deletedObjects.GroupBy(o => o.context.ParameterGroup.LogDataTableName))
        {
            var logRecords = new List<LogRecordBaseData>(groups.Count());

            foreach (var deleted in groups)
                logRecords.Add(Builders.DataLog.BuilderDataLogDeleteData.Build(deleted.context, deleted.deletedObject));

            WriterDataLogRecord writer = new(groups.Key);
            writer.WriteLogRecords(logRecords);
        }
    }

    public void LogEventDeleteVersionRecords(
        IEnumerable<(DataLogContext context, Objects.Database.ReferenceObjectDescription deletedVersionObject)> deletedVersionObjects)
    {
        if (deletedVersionObjects is null)
            return;

        // Version deletions use their own builder; grouping and writing match the delete
        // overloads.
        foreach (var groups in deletedVersionObjects.GroupBy(o => o.context.ParameterGroup.LogDataTableName))
        {
            var logRecords = new List<LogRecordBaseData>(groups.Count());

            foreach (var deleted in groups)
                logRecords.Add(Builders.DataLog.BuilderDataLogDeleteVersionData.Build(deleted.context, deleted.deletedVersionObject));

            WriterDataLogRecord writer = new(groups.Key);
            writer.WriteLogRecords(logRecords);
        }
    }

    private static List<LogRecordBaseData> LogParentChanged(
        DataLogContext context,
        Objects.Database.ReferenceObjectDescription? prevObject,
        Objects.Database.ReferenceObjectDescription currentObject)
    {
        // Parent links are logged only for the Simple hierarchy type; any other type gives an
        // empty list.
        var hierarchyTypeIsTree =
            context.ParameterGroup.HierarchyType == Data.ParameterGroupHierarchyType.Simple;

        if (!hierarchyTypeIsTree)
            return [];

        // Null propagation turns a missing prevObject, parent or description into a null Guid. So
        // an added object with a parent compares null against that parent's Guid and counts as
        // changed, while two missing parents compare equal and log nothing.
        var parentGuidChanged =
            prevObject?.ParentObject?.ObjectDescription?.Guid != currentObject?.ParentObject?.ObjectDescription?.Guid;

        if (!parentGuidChanged)
            return [];

        List<LogRecordBaseData> logRecords = new(1);

        // Example: moving an object from parent A to parent B logs a delete link A→object from the
        // previous state, then a create link B→object from the current state. A side whose parent
        // is missing, or whose parent Guid equals Guid.Empty, adds no record.
        if (prevObject?.ParentObject is not null &&
            prevObject.ParentObject.ObjectDescription?.Guid != Guid.Empty)
        {
            var records = LogEventDeleteLink(context, prevObject.ParentObject, prevObject);
            if (records.Count != 0)
                logRecords.AddRange(records);
        }

        if (currentObject?.ParentObject is not null &&
            currentObject.ParentObject.ObjectDescription?.Guid != Guid.Empty)
        {
            var records = LogEventCreateLink(context, currentObject.ParentObject, currentObject);
            if (records.Count != 0)
                logRecords.AddRange(records);
        }

        return logRecords;
    }

    private static List<LogRecordBaseData> LogChildChanged(
        DataLogContext context,
        Objects.Database.ReferenceObjectDescription currentObject)
    {
        // Used on the add path: with no current children there is nothing to link.
        if (currentObject.Child.Count == 0)
            return [];

        // A newly constructed description serves as the previous state for the diff.
        Objects.Database.ReferenceObjectDescription prevObject = new();

        return LogChildChanged(context, prevObject, currentObject);
    }

    private static List<LogRecordBaseData> LogChildChanged(
        DataLogContext context,
        Objects.Database.ReferenceObjectDescription prevObject,
        Objects.Database.ReferenceObjectDescription currentObject)
    {
        var hierarchyTypeIsTree =
            context.ParameterGroup.HierarchyType == Data.ParameterGroupHierarchyType.Simple;

        // Same Simple-only rule as LogParentChanged.
        if (!hierarchyTypeIsTree)
            return [];

        List<LogRecordBaseData> logRecords = new(1);

        // ChildDiff fills add and delete from the two child lists. Delete links are logged against
        // prevObject before create links against currentObject.
        ChildObjectsDiff.ChildDiff(prevObject.Child, currentObject.Child, out var add, out var delete);

        foreach (var deletedChildObject in delete)
        {
            var records = LogEventDeleteLink(context, prevObject, deletedChildObject);
            if (records.Count != 0)
                logRecords.AddRange(records);
        }

        foreach (var addedChildObject in add)
        {
            var records = LogEventCreateLink(context, currentObject, addedChildObject);
            if (records.Count != 0)
                logRecords.AddRange(records);
        }

        return logRecords;
    }

    private static List<LogRecordBaseData> LogEventCreateLink(
        DataLogContext context,
        Objects.Database.ReferenceObjectDescription parentObject,
        Objects.Database.ReferenceObjectDescription childObject)
    {
        // Both link helpers return an empty list when LogData is off, so the batch paths that skip
        // that check still log no links.
        if (!context.ParameterGroup.LogData)
            return [];

        return Builders.DataLog.BuilderDataLogCreateLink.Build(context, parentObject, childObject);
    }

    private static List<LogRecordBaseData> LogEventDeleteLink(
        DataLogContext context,
        Objects.Database.ReferenceObjectDescription parentObject,
        Objects.Database.ReferenceObjectDescription childObject)
    {
        if (!context.ParameterGroup.LogData)
            return [];

        return Builders.DataLog.BuilderDataLogDeleteLink.Build(context, parentObject, childObject);
    }

    private static List<LogRecordBaseData> LogSignaturesChanged(
        DataLogContext context,
        Objects.Database.ReferenceObjectDescription? prevObject,
        Objects.Database.ReferenceObjectDescription currentObject)
    {
        if (!context.ParameterGroup.LogData)
            return [];

        // prevObject may be null on the add path and is passed to the diff as is.
        return DiffBuilders.SignaturesDiff.GetSignaturesDiff(context, prevObject, currentObject);
    }
}
