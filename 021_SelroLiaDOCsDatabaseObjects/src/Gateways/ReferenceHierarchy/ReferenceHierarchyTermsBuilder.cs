using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.ReferenceHierarchy
{
    /// <summary>
    /// Условия запросов к таблице ссылок сложной иерархии (<see cref="ComplexHierarchyReferenceGateway.HierarchyGroup"/>):
    /// ObjectId - дочерний объект, ParentId - родитель.
    /// </summary>
    internal static class ReferenceHierarchyTermsBuilder
    {
        private const string HierarchyAlias = "hierarchyLinks";

        /// <summary>
        /// Условия на строки таблицы ссылок с псевдонимом <paramref name="tableAlias"/>: удалённые ссылки
        /// по <paramref name="deleted"/>, и при <paramref name="productStructureId"/> больше 0 - только ссылки этой
        /// структуры изделия (0 - без отбора по структуре).
        /// </summary>
        public static void AddAdditionalTerms(ComplexHierarchyReferenceGateway gateway, TermBlock terms, string tableAlias,
            DeletedLoadSettings deleted, int productStructureId)
        {
            if (gateway == null)
                throw new ArgumentNullException(nameof(gateway));
            if (terms == null)
                throw new ArgumentNullException(nameof(terms));

            // Load adds no deleted term, so both deleted and live links are returned.
            switch (deleted)
            {
                case DeletedLoadSettings.NotLoad:
                    terms.AddTerm(tableAlias, SystemFields.Deleted, OperationType.Equal, 0);
                    break;
                case DeletedLoadSettings.DeletedOnly:
                    terms.AddTerm(tableAlias, SystemFields.Deleted, OperationType.NotEqual, 0);
                    break;
            }

            if (productStructureId > 0)
                terms.AddTerm(tableAlias, SystemFields.ObjectStructure, OperationType.Equal, productStructureId);
        }

        /// <summary>
        /// Ограничивает запрос объектов <paramref name="query"/> (по управляющей группе) объектами иерархии
        /// относительно <paramref name="objectId"/>: 0 - только сам объект; 1 - дочерние объекты первого уровня
        /// (при <paramref name="objectId"/> 0 - корневые объекты, не вложенные ни в один); N больше 1 - дочерние
        /// до N-го уровня; -1 - все дочерние на любом уровне. Учитываются только неудалённые ссылки.
        /// </summary>
        public static void AddHierarchyTerms(ComplexHierarchyReferenceGateway gateway, SelectQueryBuilder query, int objectId, int inheritanceLevel)
        {
            if (gateway == null)
                throw new ArgumentNullException(nameof(gateway));
            if (query == null)
                throw new ArgumentNullException(nameof(query));

            string mainIdField = query.Field(query.SelectAlias, SystemFields.Id);

            if (inheritanceLevel == 0)
            {
                // Only the object itself; without an object there is nothing to restrict.
                if (objectId > 0)
                    query.Where.AddTerm(query.SelectAlias, SystemFields.Id, OperationType.Equal, objectId);
                return;
            }

            if (objectId <= 0)
            {
                // Roots are the objects that are nobody's child; deeper levels from the root are
                // the whole reference.
                if (inheritanceLevel == 1)
                    query.Where.AddOneOfTerm(mainIdField, BuildChildrenQuery(gateway, null)).Not = true;
                return;
            }

            if (inheritanceLevel == 1)
            {
                query.Where.AddOneOfTerm(mainIdField, BuildChildrenQuery(gateway, new[] { objectId }));
                return;
            }

            // Deeper levels are collected level by level; -1 walks until a level adds no new
            // object, and ids already seen are not walked again, so a looped hierarchy ends.
            var found = new HashSet<int>();
            var frontier = new List<int> { objectId };
            for (int level = 1; frontier.Count > 0 && (inheritanceLevel < 0 || level <= inheritanceLevel); level++)
            {
                var children = new List<int>();
                foreach (IReadOnlyList<int> part in frontier.SplitBySegments(gateway.Database.Features.MaxRowsPerInsert))
                    children.AddRange(BuildChildrenQuery(gateway, part).ExecuteList<int>());

                frontier = children.Where(found.Add).ToList();
            }

            // No children: -1 matches no object id, so the query returns nothing.
            query.Where.AddOneOfTerm(query.SelectAlias, SystemFields.Id, found.Count > 0 ? found.ToList() : new List<int> { -1 });
        }

        /// <summary>
        /// Запрос ObjectId неудалённых ссылок, родитель которых в <paramref name="parentIds"/> (null - любой).
        /// </summary>
        private static SelectQueryBuilder BuildChildrenQuery(ComplexHierarchyReferenceGateway gateway, IEnumerable<int> parentIds)
        {
            var childrenQuery = SelectQueryBuilder.Create(gateway.HierarchyGroup, HierarchyAlias, gateway.Database)
                .AddField(HierarchyAlias, SystemFields.ObjectId);
            childrenQuery.EncryptionSupported = gateway.EncryptionSupported;

            if (parentIds != null)
                childrenQuery.Where.AddOneOfTerm(HierarchyAlias, SystemFields.ParentId, parentIds.ToList());

            AddAdditionalTerms(gateway, childrenQuery.Where, HierarchyAlias, DeletedLoadSettings.NotLoad, 0);
            return childrenQuery;
        }
    }
}
