/*
 * Reads, for one object, the objects that point back to it through an any-reference link, and
 * gathers them into one log link record. GetLinkedObjects first queries the cross-links table for
 * rows whose master side is the given object, grouping the slave object ids by referencing group
 * id. Then, for each group, it loads that group's description through the parameter groups gateway
 * and queries the group's table for those ids. The two gateways passed to the constructor are
 * shared by both steps, and all results go into one LogLinkXML.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using JetBrains.Annotations;
using NLog;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;
using SelroLia.DOCs.NLog.Extensions;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    /// <summary>
    /// Класс для загрузки объектов, ссылающихся на заданный объект по любым ссылкам.
    /// </summary>
    internal sealed class AnyReferencesLinkedObjectsReader
    {
        #region .ctor

        /// <summary>
        /// Создает экземпляр класса.
        /// </summary>
        /// <param name="openedDatabaseGateway">Шлюз открытой базы данных.</param>
        /// <param name="parameterGroupsGateway">Шлюз групп параметров.</param>
        public AnyReferencesLinkedObjectsReader(
            DatabaseGateway openedDatabaseGateway,
            ParameterGroupsGateway parameterGroupsGateway)
        {
            _openedDatabaseGateway = openedDatabaseGateway;
            _parameterGroupsGateway = parameterGroupsGateway;
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Возвращает объекты, связанные через все группы-ссылки с заданным.
        /// </summary>
        /// <param name="loadParams">Параметры чтения объектов, связанных ссылками.</param>
        /// <param name="linkParameter">Класс-ссылка типа any-reference.</param>
        [NotNull]
        public LogLinkXML GetLinkedObjects(
            [NotNull] LinkedObjectsReadParameters loadParams,
            ParameterGroup linkParameter)
        {
            // The record describes the link parameter itself; objects found for every referencing
            // group are appended to its LinkedObjects, so when no cross-links match the record is
            // returned with an empty list.
            var linkLog = new LogLinkXML(
                linkParameter.TableName, linkParameter.Caption, linkParameter.Key.Id, linkParameter.Key.Guid);
            var referenceIdToObjects = GetLinksToAnyObjects(loadParams, linkParameter);

            foreach (var referenceIdAndObjects in referenceIdToObjects)
            {
                var referenceId = referenceIdAndObjects.Key;
                var objectIds = referenceIdAndObjects.Value;
                // Each referencing group costs one more query against that group's own table; a
                // group the parameter groups gateway cannot find contributes nothing.
                var linkedObjects = GetObjectsByLinks(referenceId, objectIds);
                linkLog.LinkedObjects.AddRange(linkedObjects);
            }

            return linkLog;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Собирает запросы на чтение ссылок и связанных объектов.
        /// </summary>
        /// <param name="loadParams">Параметры чтения объектов, связанных ссылками.</param>
        /// <param name="linkParameter">Класс-ссылка типа any-reference.</param>
        /// <returns>Id классов-ссылок и связанные объекты.</returns>
        [NotNull]
        private Dictionary<int, List<int>> GetLinksToAnyObjects(
            [NotNull] LinkedObjectsReadParameters loadParams, [NotNull] ParameterGroup linkParameter)
        {
            // Keys are referencing group ids (SlaveGroupID); values are the slave object ids found
            // for that group, ascending because of the ordering below.
            var referenceIdToObjectId = new Dictionary<int, List<int>>();
            var selectLinks = SelectQueryBuilder.Create<SystemTables>(SystemTables.CrossLinks, CrossLinksAlias, _openedDatabaseGateway);
            selectLinks.AddField<Fields.CrossLinks>(CrossLinksAlias, Fields.CrossLinks.SlaveGroupID);
            selectLinks.AddField<Fields.CrossLinks>(CrossLinksAlias, Fields.CrossLinks.SlaveID);
            AddWhereGetLinks(selectLinks, loadParams, linkParameter);
            // сортировочка нужна, чтобы составлять списки ссылок для каждого класса-ссылки
            selectLinks.AddOrder<Fields.CrossLinks>(CrossLinksAlias, Fields.CrossLinks.SlaveGroupID);
            selectLinks.AddOrder<Fields.CrossLinks>(CrossLinksAlias, Fields.CrossLinks.SlaveID);
            // int.MinValue acts as a sentinel so the first row always opens a new list. The
            // grouping relies on the SlaveGroupID order: rows of one group are contiguous, so a
            // change of id starts a new list. Unordered rows would reach Dictionary.Add twice with
            // the same key and throw. Example: rows (5,10), (5,12), (7,3) give {5: [10, 12], 7:
            // [3]}.
            var lastReferenceId = int.MinValue;
            var objectIds = new List<int>();
            using (var linksReader = selectLinks.ExecuteReader())
            {
                while (linksReader.Read())
                {
                    // Column indexes follow the AddField order: 0 is SlaveGroupID, 1 is SlaveID.
                    var referenceId = linksReader.GetInt32(0);
                    var objectId = linksReader.GetInt32(1);
                    if (lastReferenceId != referenceId)
                    {
                        objectIds = new List<int>();
                        referenceIdToObjectId.Add(referenceId, objectIds);
                        lastReferenceId = referenceId;
                    }      
                    objectIds.Add(objectId);
                }
            }

            return referenceIdToObjectId;
        }

        /// <summary>
        /// Restricts cross-links to rows whose master side is this object. The master group comes
        /// from the link parameter's GetMasterGroupId and the master id from loadParams.ObjectId.
        /// </summary>
        private static void AddWhereGetLinks(
            [NotNull] QueryBuilder selectLinkedObjects, [NotNull] LinkedObjectsReadParameters loadParams, ParameterGroup linkParameter)
        {
            var masterGroupId = linkParameter.GetMasterGroupId();
            var objectId = loadParams.ObjectId;

            selectLinkedObjects.Where.AddTerm<Fields.CrossLinks>(
                CrossLinksAlias, Fields.CrossLinks.MasterGroupID, "=", masterGroupId);
            selectLinkedObjects.Where.AddTerm<Fields.CrossLinks>(
                CrossLinksAlias, Fields.CrossLinks.MasterID, "=", objectId);

            // With SupportDesktop set, only rows with DeleteChangeListID equal to 0 and
            // CreateChangeListID other than 0 are kept; otherwise change-list ids are not
            // filtered.
            if (loadParams.SupportDesktop)
            {
                selectLinkedObjects.Where.AddTerm<Fields.CrossLinks>(
                    CrossLinksAlias, Fields.CrossLinks.DeleteChangeListID, "=", 0);
                selectLinkedObjects.Where.AddTerm<Fields.CrossLinks>(
                    CrossLinksAlias, Fields.CrossLinks.CreateChangeListID, "<>", 0);
            }
        }

        /// <param name="linkReferenceId">Id класса-ссылки типа any-reference.</param>
        /// <param name="linkedObjectIds">Ссылки для данного класса-ссылки типа any-reference.</param>
        [NotNull, ItemNotNull]
        private List<LogLinkedObjectXML> GetObjectsByLinks(int linkReferenceId,
            [NotNull] IReadOnlyCollection<int> linkedObjectIds)
        {
            var linkedObjects = new List<LogLinkedObjectXML>();
            var reference = _parameterGroupsGateway.GetParameterGroup(linkReferenceId, true, false, true);

            // Without a group description no table or key field can be chosen, so the method logs
            // a warning and returns an empty list, which the caller appends as nothing.
            if (reference is null)
            {
                _logger.Warn("AnyReferencesLinkedObjectsReader::GetObjectsByLinks:: No reference found with PK={linkReferenceId}", linkReferenceId);
                return new List<LogLinkedObjectXML>(0);
            }

            // The key value read for each object is the column of the group's default parameter;
            // Single throws if no parameter, or more than one, has DefaultParameterId.
            var backLinkParameter = reference.Parameters.Single(p => p.Key.Id == reference.DefaultParameterId).FieldName;
            var selectLinkedObjects = SelectQueryBuilder.Create(reference, AnyRefLinkedTableAlias, _openedDatabaseGateway);
            selectLinkedObjects.AddField(AnyRefLinkedTableAlias, SystemFields.GUID);
            selectLinkedObjects.AddField(AnyRefLinkedTableAlias, selectLinkedObjects.Field(backLinkParameter));
            AddWhereGetObjects(selectLinkedObjects, linkedObjectIds);

            using (var dataReader = selectLinkedObjects.ExecuteReader())
            {
                var linkName = reference.Caption;
                var linkGuid = reference.Key.Guid;
                while (dataReader.Read())
                {
                    // Column 0 is the GUID and column 1 the default parameter value, turned into
                    // text with ToString. Every object is logged with the action "CREATE_OBJECT"
                    // and the referencing group's caption and GUID.
                    var linkedObjectGuid = dataReader.GetGuid(0);
                    var keyString = dataReader[1].ToString();
                    var logLinkedObject = new LogLinkedObjectXML("CREATE_OBJECT", linkName, linkGuid, keyString, linkedObjectGuid);
                    linkedObjects.Add(logLinkedObject);
                }
            }

            return linkedObjects;
        }

        /// <summary>
        /// Keeps only rows with CurrentVersion equal to 1 whose ID is among the ids collected from
        /// the cross-links.
        /// </summary>
        private static void AddWhereGetObjects(
            [NotNull] QueryBuilder selectLinkedObjects, [NotNull] IReadOnlyCollection<int> linkedObjectIds)
        {
            selectLinkedObjects.Where.AddTerm<SystemFields>(AnyRefLinkedTableAlias, SystemFields.CurrentVersion, "=", 1);
            selectLinkedObjects.Where.AddOneOfTerm<SystemFields>(AnyRefLinkedTableAlias, SystemFields.ID, linkedObjectIds);
        }

        #endregion

        #region Fields

        /// <summary>
        /// Each alias names its table in both the field list and the where terms of one query, so
        /// both uses must stay the same.
        /// </summary>
        private const string CrossLinksAlias = "clTable";
        private const string AnyRefLinkedTableAlias = "arLnkTable";
      
        private readonly DatabaseGateway _openedDatabaseGateway;

        /// <summary>
        /// Шлюз групп параметров.
        /// </summary>
        private readonly ParameterGroupsGateway _parameterGroupsGateway;

        private static readonly Logger _logger = NLogHelper.Log;
        #endregion
    }
}
