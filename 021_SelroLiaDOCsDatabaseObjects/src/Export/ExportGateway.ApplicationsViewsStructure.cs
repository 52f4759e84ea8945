/*
 * Writes the applications, reference view settings and reference structure sections of an export
 * through a TextDataWriter, calling OutputAsync after each section it writes. ExportStructureAsync
 * resets Counter and TotalCount and writes the linked parameter group keys. For each linked
 * reference it then writes either the full structure, with groups pruned by GetExportGroups, or
 * only the identifying keys of groups, parameters, signature types and stages. ExportViewsAsync
 * collects view settings per reference and uses WriteExternalObjects to write keys of groups,
 * parameters and classes referenced by {{...}} placeholders in the settings data. Both reference
 * passes add ten per linked reference to Counter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.TextSerializers;
using SelroLia.DOCs.DatabaseObjects.Export.Objects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Server.Common;

namespace SelroLia.DOCs.DatabaseObjects.Export;

/// <summary>
/// Класс для формирования выгрузки в файл или для методов удаленного доступа.
/// </summary>
public partial class ExportGateway : Gateway, IExportDataSettings
{
    /// <summary>
    /// Writes only applications whose Guid appears in ApplicationIds, in ApplicationIds order, and
    /// skips ids with no match. If no id matches, no array is written and OutputAsync is not
    /// called. A repeated id is serialized again, because the list is built straight from
    /// ApplicationIds without deduplication.
    /// </summary>
    private async ValueTask ExportApplicationsAsync(TextDataWriter writer)
    {
        if (ApplicationIds.IsNullOrEmpty())
        {
            return;
        }

        // The session is disposed at the end of the method, so it stays open through both the
        // lookup and the serialization.
        using var session = new DatabaseSession(Database);
        var gateway = new ApplicationsGateway(this);
        // Indexes every application by Guid so each requested id is a single lookup. ToDictionary
        // throws if two applications share a Guid.
        var allApplications = gateway.GetApplications().ToDictionary(app => app.Guid);

        var applications = new List<ApplicationDataObject>(ApplicationIds.Count);
        foreach (var appId in ApplicationIds)
        {
            if (allApplications.TryGetValue(appId, out var application))
            {
                applications.Add(application);
            }
        }

        if (applications.Count == 0)
        {
            return;
        }

        writer.WriteStartArray("Applications");
        foreach (var application in applications)
        {
            writer.Serialize(application);
        }
        writer.WriteEndArray();
        await OutputAsync(writer, false);
    }

    private async ValueTask ExportViewsAsync(TextDataWriter writer)
    {
        // When IncludeViews is false, no ReferenceSettings array is written, but Counter still
        // advances and OutputAsync still runs below.
        if (IncludeViews)
        {
            writer.WriteStartArray("ReferenceSettings");

            var gateway = new SettingsGateway(this);
            foreach (var linkedObject in LinkedObjects)
            {
                var groupId = linkedObject.Key;
                // References whose group fails CanExportObjectsGroup get no entry at all in
                // ReferenceSettings.
                if (!CanExportObjectsGroup(GroupsGateway.GetParameterGroup(groupId, true)))
                {
                    continue;
                }

                // References flagged ObjectsOnly contribute no view settings.
                if (linkedObject.Value?.ObjectsOnly ?? false)
                {
                    continue;
                }

                var groups = linkedObject.Value.ParameterGroupTree;
                var structureSettings = linkedObject.Value.StructureSettings;
                var settings = new List<Settings>();

                // A tree without a master group stops the whole export with
                // InvalidOperationException. The master group supplies the header of this
                // reference's object, which is closed by WriteEndObject below.
                var masterGroup = groups.GetMasterGroup() ?? throw new InvalidOperationException(nameof(groups.GetMasterGroup));
                WriteGroupHeader(writer, masterGroup, true);

                foreach (var group in groups)
                {
                    switch (group.GroupType)
                    {
                        case ParameterGroupType.Reference:
                        {
                            // Only Reference-type groups supply settings. A Views list in the
                            // structure settings keeps only settings whose Id it contains; a null
                            // list keeps all of them. Example: Views {3, 7} with group settings
                            // ids 3 and 5 keeps only setting 3.
                            var groupSettings = gateway.GetExportSettings(group.Key.Id);
                            var views = structureSettings?.Views;
                            if (views != null)
                            {
                                foreach (var settingsOfGroup in groupSettings)
                                {
                                    if (views.Contains(settingsOfGroup.Id))
                                    {
                                        settings.Add(settingsOfGroup);
                                    }
                                }
                            }
                            else
                            {
                                settings.AddRange(groupSettings);
                            }
                        }
                            break;
                    }
                }

                // External links are computed from the Data of every collected setting. Empty Data
                // is passed along too; WriteExternalObjects skips it.
                WriteExternalObjects(writer, groups, settings.Select(s => s.Data));

                foreach (var setting in settings)
                {
                    // Settings with empty Data are left out of the output, although they were
                    // already counted in the settings list.
                    if (!string.IsNullOrEmpty(setting.Data))
                    {
                        writer.WriteStartElement("Settings");
                        writer.Serialize(setting);
                        writer.WriteEndElement();
                    }
                }

                writer.WriteEndObject();
            }

            writer.WriteEndArray();
        }

        // Advances progress by ten per linked reference, matching the ten-per-reference share that
        // ExportStructureAsync reserves in TotalCount.
        Counter += LinkedObjects.Count * 10;
        await OutputAsync(writer, false);
    }

    /// <summary>
    /// Overload for callers that have no extra group ids to resolve.
    /// </summary>
    private void WriteExternalObjects(TextDataWriter writer, ParameterGroupCollection groups, IEnumerable<string> dataCollection)
        => WriteExternalObjects(writer, groups, dataCollection, Array.Empty<int>());

    /// <summary>
    /// Writes the keys of groups, parameters and classes that are referenced but lie outside the
    /// given tree, as three optional arrays. The tree's own group and parameter ids are seeded with
    /// default(GuidKey) placeholders, so later lookups treat them as known and do not resolve them.
    /// WriteLinked writes only non-null values.
    /// </summary>
    private void WriteExternalObjects(TextDataWriter writer, ParameterGroupCollection groups, IEnumerable<string> dataCollection, IEnumerable<int> groupIds)
    {
        var linkedGroups = new SortedDictionary<int, GuidKey>();
        var linkedParameters = new SortedDictionary<int, GuidKey>();
        var linkedClasses = new SortedDictionary<int, GuidKey>();

        foreach (var group in groups)
        {
            // SortedDictionary.Add throws on a duplicate key. Group ids must therefore be unique
            // in the tree, and each parameter id may appear in only one group.
            linkedGroups.Add(group.Key.Id, default);
            foreach (var parameter in group.Parameters)
            {
                linkedParameters.Add(parameter.Key.Id, default);
            }
        }

        // Extra group ids not already in the tree are resolved to real keys; ids the gateway
        // cannot find are dropped.
        foreach (var groupId in groupIds)
        {
            if (!linkedGroups.ContainsKey(groupId))
            {
                var group = GroupsGateway.GetParameterGroup(groupId, true);
                if (group != null)
                {
                    linkedGroups.Add(groupId, group.Key);
                }
            }
        }

        foreach (var data in dataCollection)
        {
            if (string.IsNullOrEmpty(data))
            {
                continue;
            }

            // Finds placeholders made of double braces around optional $, #, d and - markers
            // followed by digits. For example, {{#12}} matches as "{{", "#", "12", "}}".
            // ImportedIdEvaluator turns each match into an object type and an id.
            foreach (Match match in Regex.Matches(data, "(\\{\\{)+([\\$#]?d?-?)+(\\d)+(}})"))
            {
                ImportedObjectType type;
                var id = ImportedIdEvaluator.GetUsedId(match, out type);

                // An id of 0 is treated as unresolved and ignored.
                if (id == 0)
                {
                    continue;
                }

                switch (type)
                {
                    case ImportedObjectType.ParameterGroup:
                        // Groups and parameters are looked up one at a time and recorded only if
                        // found. Ids already present, including the tree's own, skip the lookup.
                        if (!linkedGroups.ContainsKey(id))
                        {
                            var group = GroupsGateway.GetParameterGroup(id, true);
                            if (group != null)
                            {
                                linkedGroups.Add(id, group.Key);
                            }
                        }

                        break;

                    case ImportedObjectType.Parameter:
                        if (!linkedParameters.ContainsKey(id))
                        {
                            var parameter = _parametersGateway.TryGetParameter(id);
                            if (parameter != null)
                            {
                                linkedParameters.Add(id, parameter.Key);
                            }
                        }

                        break;

                    // Classes are only collected here and resolved in a single batch below, so
                    // each class id is fetched once.
                    case ImportedObjectType.Class:
                        if (!linkedClasses.ContainsKey(id))
                        {
                            linkedClasses.Add(id, default);
                        }

                        break;
                }
            }
        }

        // Class keys are requested only within the catalogs of the tree's Reference groups.
        // Classes not returned keep their default placeholder and are not written.
        if (linkedClasses.Count > 0)
        {
            var catalogIds = groups
                .Where(g => g.GroupType is ParameterGroupType.Reference)
                .Select(g => g.Key.Id);

            foreach (var classKey in _classesGateway.GetClassesKeys(linkedClasses.Keys, catalogIds))
            {
                linkedClasses[classKey.Id] = classKey;
            }
        }

        WriteLinked(writer, linkedGroups, "ExternalLinkedGroups");
        WriteLinked(writer, linkedParameters, "ExternalLinkedParameters");
        WriteLinked(writer, linkedClasses, "ExternalLinkedClasses");
    }

    /// <summary>
    /// The array is opened lazily on the first non-null key, so a category with nothing resolved
    /// produces no element at all.
    /// </summary>
    private static void WriteLinked(TextDataWriter writer, SortedDictionary<int, GuidKey> linked, string elementName)
    {
        var elementWritten = false;

        foreach (var pair in linked)
        {
            if (pair.Value != null)
            {
                if (!elementWritten)
                {
                    writer.WriteStartArray(elementName);
                    elementWritten = true;
                }

                GuidKeySerializer.Serialize(writer, pair.Value);
            }
        }

        if (elementWritten)
        {
            writer.WriteEndArray();
        }
    }

    /// <summary>
    /// Sets up progress first. Example: two linked references holding 4 and 6 objects give
    /// TotalCount = 2*5*10 + 1 + 4 + 6 = 111. Each entry's Value is read here, so it must not be
    /// null at this point.
    /// </summary>
    private async ValueTask ExportStructureAsync(TextDataWriter writer)
    {
        // The linked group list is gathered before InitializeLinkedObjects runs. It is extended
        // with groups used by reference classes only when IncludeStructure is set.
        var linkedGroups = FindLinkedObjects();

        Counter = 0;
        TotalCount = (LinkedObjects.Count * 5) * 10 + 1;
        foreach (var linkedObject in LinkedObjects)
        {
            TotalCount += linkedObject.Value.Count;
        }

        InitializeLinkedObjects();

        if (IncludeStructure)
        {
            PrepareLinkedParameterGroups(linkedGroups);
        }

        GuidKeySerializer.Serialize(writer, "LinkedParameterGroups", linkedGroups.Select(g => g.Key));
        ExportStages(writer);

        var names = new List<string>(LinkedObjects.Count);

        writer.WriteStartArray("References");
        foreach (var linkedObject in LinkedObjects)
        {
            var groupId = linkedObject.Key;
            // An unknown reference group throws here and ends the export instead of skipping the
            // reference.
            var group = GroupsGateway.GetParameterGroup(groupId, true) ?? throw new InvalidOperationException(nameof(GroupsGateway.GetParameterGroup));
            if (!CanExportObjectsGroup(group))
            {
                continue;
            }

            var structureSettings = linkedObject.Value.StructureSettings;
            // With structure settings, GetExportGroups returns a pruned clone and, unless the
            // settings are full, also stores it back as ParameterGroupTree. Anything that reads
            // that tree afterwards sees the pruned version.
            var groups = structureSettings == null ? linkedObject.Value.ParameterGroupTree : GetExportGroups(linkedObject.Value, structureSettings);

            var masterGroup = groups.GetMasterGroup() ?? throw new InvalidOperationException(nameof(groups.GetMasterGroup));
            names.Add(masterGroup.Caption);
            WriteGroupHeader(writer, masterGroup, true);

            // A null entry falls back to the global IncludeStructure. Otherwise the entry needs
            // both its own IncludeStructure and not being ObjectsOnly. Every other case writes
            // only identifying keys under StructureIdentify.
            if (linkedObject.Value == null ? IncludeStructure : (!linkedObject.Value.ObjectsOnly && linkedObject.Value.IncludeStructure))
            {
                WriteCatalog(writer, groupId);
                ExportGroupsStructure(writer, groups, structureSettings);
            }
            else
            {
                writer.WriteStartElement("StructureIdentify");
                GuidKeySerializer.Serialize(writer, "ParameterGroups", groups.Select(g => g.Key));
                GuidKeySerializer.Serialize(writer, "Parameters", GetParameters(groups));
                GuidKeySerializer.Serialize(writer, "Signatures", GetSignatureTypes(groups));
                // Stage keys come from a database query over this reference's linked objects.
                GuidKeySerializer.Serialize(writer, "Stages", GetStages(group, linkedObject.Value));
                writer.WriteEndElement();
            }
            writer.WriteEndObject();
        }
        writer.WriteEndArray();

        Counter += LinkedObjects.Count * 10;
        // Passes the master group captions collected above along with the writer.
        await OutputAsync(writer, names, false);
    }

    /// <summary>
    /// Collects Guids of groups used by any reference class but absent from linkedGroups, then
    /// loads them in one call and appends them. The HashSet removes repeats across classes. The Any
    /// check scans the whole list for each Guid, so the cost grows with classes times groups.
    /// </summary>
    private void PrepareLinkedParameterGroups(List<ParameterGroup> linkedGroups)
    {
        var missingParameterGroupGuids = new HashSet<Guid>();
        foreach (var linkedObject in LinkedObjects)
        {
            var classes = linkedObject.Value?.ReferenceClasses?.Classes;
            if (classes != null)
            {
                foreach (var cls in classes)
                {
                    foreach (var groupGuid in cls.ParameterGroups)
                    {
                        if (!linkedGroups.Any(g => g.Key.Guid == groupGuid))
                        {
                            missingParameterGroupGuids.Add(groupGuid);
                        }
                    }
                }
            }
        }

        if (missingParameterGroupGuids.Count > 0)
        {
            var additionalGroups = GroupsGateway.GetParameterGroups(missingParameterGroupGuids, false, false, true, true, false);

            linkedGroups.AddRange(additionalGroups);
        }
    }

    private static IEnumerable<GuidKey> GetParameters(ParameterGroupCollection groups)
    {
        // Virtual parameters are excluded from the identity keys.
        return groups.SelectMany(g => g.Parameters)
            .Where(p => !p.IsVirtual)
            .Select(p => p.Key);
    }

    private static IEnumerable<GuidKey> GetSignatureTypes(ParameterGroupCollection groups)
    {
        // Groups with null or empty SignatureTypes are skipped, so SelectMany never sees a null
        // list.
        return groups.Where(g => !g.SignatureTypes.IsNullOrEmpty())
            .SelectMany(g => g.SignatureTypes)
            .Select(st => st.Key);
    }

    /// <summary>
    /// Returns an empty list when the group has no stage support or there are no objects; otherwise
    /// returns one key per row built from column 0 (int id) and column 1 (Guid).
    /// </summary>
    private List<GuidKey> GetStages(ParameterGroup group, ReferenceLinkedObjects objects)
    {
        if (!group.SupportsStages || objects.IsNullOrEmpty())
        {
            return new List<GuidKey>();
        }

        var query = CreateFindStagesQuery(group, objects);

        // The session is opened before the reader and disposed after it, so it covers the whole
        // read loop.
        using (new DatabaseSession(Database))
        using (DbDataReader reader = query.ExecuteReader())
        {
            var keys = new List<GuidKey>();

            while (reader.Read())
            {
                keys.Add(new GuidKey(reader.GetInt32(0), reader.GetGuid(1)));
            }

            return keys;
        }
    }

    /// <summary>
    /// Builds a nested query. The inner part selects the Stage field of the given objects where
    /// Stage &gt; 0, plus the access-rights and not-deleted terms added by QueryTermsManager. The
    /// outer part selects the PK and Guid of stages whose PK is in that inner result.
    /// </summary>
    private SelectQueryBuilder CreateFindStagesQuery(ParameterGroup group, ReferenceLinkedObjects objects)
    {
        var referenceQuery = SelectQueryBuilder.Create(group, "r", Database)
            .AddField("r", SystemFields.Stage)
            .WithTerm("r", SystemFields.Stage, OperationType.GreaterThan, 0)
            .WithOneOfTerm("r", SystemFields.PrimaryKey, objects);

        QueryTermsManager.AddAdditionalTerms(this, group, "r", referenceQuery, referenceQuery.Where, group.SupportsDesktop, AccessRightsMode.CheckRights, DeletedLoadSettings.NotLoad, null);

        return SelectQueryBuilder.Create(SystemTables.Stages, "s", Database)
           .AddField("s", Fields.Stages.PK)
           .AddField("s", Fields.Stages.Guid)
           .WithOneOfTerm("s", Fields.Stages.PK, referenceQuery);
    }

    private static ParameterGroupCollection GetExportGroups(ReferenceLinkedObjects objects, ExportDataReferenceSettings structureSettings)
    {
        // Pruning works on a clone. A full settings object returns the clone unchanged and leaves
        // the linked objects' tree as it was.
        ParameterGroupCollection groups = objects.ParameterGroupTree.Clone();
        if (structureSettings.IsFull()) return groups;

        objects.ParameterGroupTree = groups;

        var requiredParameters = GetRequiredParameters(groups);

        // Проходим по группам с конца, чтобы можно было удалять группы из списка
        for (var i = groups.Count - 1; i >= 0; i--)
        {
            // Reference and table groups go to CheckParameterGroup together with the required
            // parameter ids. Link groups go to CheckLink. Every other group type is removed from
            // the export.
            var group = groups[i];
            switch (group.GroupType)
            {
                case ParameterGroupType.Reference:
                case ParameterGroupType.Table:
                case ParameterGroupType.TableOneToMany:
                    CheckParameterGroup(i, group, groups, requiredParameters, objects, structureSettings);
                    break;

                case ParameterGroupType.Link:
                    CheckLink(i, group, groups, structureSettings);
                    break;

                default:
                    groups.RemoveAt(i);
                    break;
            }
        }

        // A null Events, EventHandlers or SignatureTypes list means that category is exported
        // without filtering.
        if (structureSettings.Events != null)
        {
            CheckExportEvents(groups, structureSettings);
        }

        if (structureSettings.EventHandlers != null)
        {
            CheckExportEventHandlers(groups, structureSettings);
        }

        if (structureSettings.SignatureTypes != null)
        {
            CheckExportSignatureTypes(groups, structureSettings);
        }

        return groups;
    }

    /// <summary>
    /// Drops user events whose Key.Id is not listed in Events. Iterating backwards keeps RemoveAt
    /// from shifting items that are still to be checked.
    /// </summary>
    private static void CheckExportEvents(ParameterGroupCollection groups, ExportDataReferenceSettings structureSettings)
    {
        foreach (var group in groups)
        {
            if (!group.UserEvents.IsNullOrEmpty())
            {
                for (var i = group.UserEvents.Count - 1; i >= 0; i--)
                {
                    var userEvent = group.UserEvents[i];

                    if (!structureSettings.Events.Contains(userEvent.Key.Id))
                    {
                        group.UserEvents.RemoveAt(i);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same backward pruning for event handlers, matched by the handler's own Id rather than a key.
    /// </summary>
    private static void CheckExportEventHandlers(ParameterGroupCollection groups, ExportDataReferenceSettings structureSettings)
    {
        foreach (var group in groups)
        {
            if (!group.EventHandlers.IsNullOrEmpty())
            {
                for (var i = group.EventHandlers.Count - 1; i >= 0; i--)
                {
                    var eventHandler = group.EventHandlers[i];

                    if (!structureSettings.EventHandlers.Contains(eventHandler.Id))
                    {
                        group.EventHandlers.RemoveAt(i);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Signature types are matched by Key.Guid, unlike events and handlers, which are matched by
    /// integer id.
    /// </summary>
    private static void CheckExportSignatureTypes(ParameterGroupCollection groups, ExportDataReferenceSettings structureSettings)
    {
        foreach (var group in groups)
        {
            if (!group.SignatureTypes.IsNullOrEmpty())
            {
                for (var i = group.SignatureTypes.Count - 1; i >= 0; i--)
                {
                    var signatureType = group.SignatureTypes[i];

                    if (!structureSettings.SignatureTypes.Contains(signatureType.Key.Guid))
                    {
                        group.SignatureTypes.RemoveAt(i);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only Reference groups contribute: their default parameter and every parameter of every
    /// index. The HashSet makes a parameter that is used by several indexes count once.
    /// </summary>
    private static HashSet<int> GetRequiredParameters(ParameterGroupCollection groups)
    {
        var requiredParameters = new HashSet<int>();

        #region Параметры, которые не должны отображаться на форме, отметить как обязательные для выгрузки

        foreach (var group in groups)
        {
            switch (group.GroupType)
            {
                case ParameterGroupType.Reference:
                    requiredParameters.Add(group.DefaultParameterId);
                    if (group.Indexes != null)
                    {
                        foreach (var index in group.Indexes)
                        {
                            foreach (var parameter in index.Parameters)
                            {
                                requiredParameters.Add(parameter.ParameterId);
                            }
                        }
                    }

                    break;
            }
        }
        #endregion

        return requiredParameters;
    }
}
