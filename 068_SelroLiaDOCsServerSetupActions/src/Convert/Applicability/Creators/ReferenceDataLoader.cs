/*
 * Resolves, for a set of references each given with object GUIDs, the reference ID, the
 * applicability group type and the IDs of those objects, loading all of it in the constructor.
 * LoadParametersDataObject fetches the parameter groups in one call and switches complex-hierarchy
 * groups to their hierarchy group. It then queries a GUID-to-ID map restricted to the requested
 * object GUIDs. The three getters only read the resulting dictionaries and return 0 for any
 * unknown reference or object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using Database = SelroLia.DOCs.Database;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Creators
{
    /// <summary>
    /// Представляет собой класс для получения данных справочников.
    /// </summary>
    internal class ReferenceDataLoader
    {
        #region Private fields

        /// <summary>
        /// Содержит пары GUID - ИД справочника применяемости.
        /// </summary>
        private readonly Dictionary<Guid, int> _referenceKeys;
        /// <summary>
        /// Содержит пары GUID справочника - коллекция пар GUID - ИД объекта.
        /// </summary>
        private readonly Dictionary<Guid, Dictionary<Guid, int>> _objectKeys;
        /// <summary>
        /// Содержит пары GUID справочника - группа справочника применяемости.
        /// </summary>
        private readonly Dictionary<Guid, int> _applicabilityGroups;

        #endregion Private fields

        #region Constructors

        public ReferenceDataLoader(Dictionary<Guid, IEnumerable<Guid>> referencesData, Gateway gateway)
        {
            _referenceKeys = new Dictionary<Guid, int>(referencesData.Count);
            _objectKeys = new Dictionary<Guid, Dictionary<Guid, int>>(referencesData.Count);
            _applicabilityGroups = new Dictionary<Guid, int>(referencesData.Count);

            LoadParametersDataObject(referencesData, gateway);
        }

        #endregion Constructors

        #region Public methods

        /// <summary>
        /// Возвращает ID справочника применяемости по GUID.
        /// </summary>
        public int GetReferenceID(Guid referenceGuid)
        {
            return _referenceKeys.GetDictValueOrDefault(referenceGuid, 0);
        }

        /// <summary>
        /// Возвращает ID объекта справочника применяемости по GUID объекта и GUID справочника.
        /// </summary>
        public int GetObjectID(Guid referenceGuid, Guid objectGuid)
        {
            // Two-level lookup: reference GUID first, then object GUID. A miss at either level
            // gives 0.
            if (!_objectKeys.TryGetValue(referenceGuid, out Dictionary<Guid, int> objectKeys))
                return 0;

            if (!objectKeys.TryGetValue(objectGuid, out int objectID))
                return 0;

            return objectID;
        }

        /// <summary>
        /// Возвращает тип группы применяемости для справочника по GUID.
        /// </summary>
        public int GetApplicabilityGroupType(Guid referenceGuid)
        {
            // The group type is recorded before the object query. A reference whose objects all
            // failed to match therefore still reports type 1 or 2 here, while GetReferenceID
            // returns 0 for it.
            return _applicabilityGroups.GetDictValueOrDefault(referenceGuid, 0);
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Загружает группы параметров и определяет, являются ли они справочниками применяемости.
        /// </summary>
        private void LoadParametersDataObject(Dictionary<Guid, IEnumerable<Guid>> referencesData, Gateway gateway)
        {
            var gat = new ParameterGroupsGateway(gateway);

            ParameterGroupCollection parameterGroups = gat.GetParameterGroups(
                referencesData.Keys, true, false, true, true, false);

            foreach (var data in referencesData)
            {
                // A reference with no loaded group is skipped and gets no entry in any dictionary.
                // The same holds below for a complex group with no hierarchy group.
                ParameterGroup group = parameterGroups.FirstOrDefault(pg => pg.Key.Guid == data.Key);
                if (group == null)
                    continue;

                int referenceId = group.Key.Id;
                ParameterGroup groupForQuery = group;
                SystemFields valuesParameterKey = SystemFields.ObjectID;

                // Однодельные справочники могут быть иерархическими
                if (group.HierarchyType == ParameterGroupHierarchyType.Complex)
                {
                    // For a complex hierarchy the IDs come from the hierarchy group. Its own ID
                    // replaces the reference ID, and the value column becomes
                    // SourceObjectIDParameterID. Such references get type 2; all others get type
                    // 1.
                    ParameterGroup hierarchyGroup = gat.GetHierarchyGroup(referenceId, true);
                    if (hierarchyGroup == null)
                        continue;

                    groupForQuery = hierarchyGroup;
                    referenceId = hierarchyGroup.Key.Id;
                    valuesParameterKey = SystemFields.SourceObjectIDParameterID;

                    // Add cannot collide here because each data.Key is a distinct key of
                    // referencesData.
                    _applicabilityGroups.Add(data.Key, 2);
                }
                else
                    _applicabilityGroups.Add(data.Key, 1);

                // Maps each object GUID to the chosen ID column, limited to the GUIDs listed for
                // this reference.
                var objectKeys = Database.Select
                    .SelectQueryBuilder.Create(groupForQuery, gateway.Database)
                    .AddField(SystemFields.ObjectGuid)
                    .AddField(valuesParameterKey)
                    .WithOneOfTerm(
                        SystemFields.ObjectGuid,
                        data.Value,
                        Database.Terms.LogicalOperatorType.And)
                    .ExecuteDictionary<Guid, int>();

                // The reference ID and the object map are stored only when at least one requested
                // object was found.
                if (objectKeys.Count > 0)
                {
                    _referenceKeys.Add(data.Key, referenceId);

                    _objectKeys.GetOrAdd(data.Key, () => objectKeys);
                }
            }
        }
        #endregion Private methods
    }
}
