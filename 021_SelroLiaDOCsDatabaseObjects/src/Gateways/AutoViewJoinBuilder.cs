/*
 * Finds or adds a left outer join from a query's object table to an extended-parameter auto view.
 * The first overload derives the view name and join alias through GetAutoViewName. It takes the
 * table alias from the query and then calls the second overload. The second overload looks the
 * join up by alias and adds it only when it is absent. As a result, repeated calls that resolve to
 * the same alias share one join.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using static SelroLia.DOCs.Data.ExtendedParameters;
using static SelroLia.DOCs.Data.ExtendedParameters.Fields;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    /// <summary>
    /// Конструктор JOIN-а для расширенных параметров
    /// </summary>
    internal static class AutoViewJoinBuilder
    {
        /// <summary>
        /// Получить JOIN (Если нет в запросе, создать)
        /// </summary>
        public static Join GetOrAddAutoViewJoin(ParameterGroup link, ParameterGroup mainGroup, SelectQueryBuilder query, ExtendedParameterInfo parameterInfo)
        {
            // link is not checked here; it goes only into query.Alias together with mainGroup.
            ArgumentsValidator.ThrowIfParameterGroupIsNull(mainGroup, nameof(mainGroup));
            ArgumentsValidator.ThrowIfQueryIsNull(query, null);
            ArgumentsValidator.ThrowIfParameterIsNull(parameterInfo, null);

            // The view name depends on the parameter's value table and, through the view number,
            // on the parameter itself. A nonzero view number appends "_N" to the name, so
            // parameters held in different views of one group get different aliases.
            string autoViewName = AutoViewJoinBuilder.GetAutoViewName(query.Database, mainGroup: mainGroup, parameterInfo: parameterInfo, autoViewAlias: out string autoViewAlias);
            string tableAlias = query.Alias(link, mainGroup);

            return GetOrAddAutoViewJoin(tableAlias, autoViewName, autoViewAlias, query, parameterInfo);
        }


        /// <summary>
        /// Получить JOIN (Если нет в запросе, создать)
        /// </summary>
        /// <param name="tableToJoinAlias">Объект, к которому производится Join</param>
        /// <param name="autoViewName">Имя объекта</param>
        /// <param name="autoViewAlias">Псевдоним объекта</param>
        public static Join GetOrAddAutoViewJoin(string tableToJoinAlias, string autoViewName, string autoViewAlias, SelectQueryBuilder query, ExtendedParameterInfo parameterInfo)
        {
            // Empty strings are rejected as well as null, both with ArgumentNullException.
            if (string.IsNullOrEmpty(tableToJoinAlias))
            {
                throw new ArgumentNullException(nameof(tableToJoinAlias));
            }

            if (string.IsNullOrEmpty(autoViewName))
            {
                throw new ArgumentNullException(nameof(autoViewName));
            }

            if (string.IsNullOrEmpty(autoViewAlias))
            {
                throw new ArgumentNullException(nameof(autoViewAlias));
            }

            ArgumentsValidator.ThrowIfQueryIsNull(query, null);
            ArgumentsValidator.ThrowIfParameterIsNull(parameterInfo, null);

            // A join found by alias is returned as is; its target name and ON terms are not
            // compared with autoViewName.
            Join join = query.GetJoinByAlias(autoViewAlias);

            if (join == null)
            {
                // LeftOuter keeps base-table rows that have no matching view row.
                join = query.AddJoin(
                    autoViewName,
                    autoViewAlias,
                    JoinType.LeftOuter,
                    false);

                // The three equalities tie a view row to the object with the same id, master path
                // and storage place.
                join.On.AddTermEquals(query.Field(tableToJoinAlias, SystemFields.Id), query.Field(autoViewAlias, AutoView.ObjectID), false);
                join.On.AddTermEquals(query.Field(tableToJoinAlias, SystemFields.MasterPath), query.Field(autoViewAlias, AutoView.ReferenceMasterPath), false);
                join.On.AddTermEquals(query.Field(tableToJoinAlias, SystemFields.StoragePlaceId), query.Field(autoViewAlias, AutoView.ReferenceStoragePlaceId), false);
            }

            return join;
        }


        /// <summary>
        /// Получить имя объекта автопредставления расширенных параметров в базе данных
        /// </summary>
        /// <param name="parameterInfo">Параметр</param>
        /// <param name="autoViewAlias">Псевдоним объекта</param>
        /// <returns>Имя объекта автопредставления расширенных параметров в базе данных</returns>
        public static string GetAutoViewName(DatabaseGateway database, ParameterGroup mainGroup, ExtendedParameterInfo parameterInfo, out string autoViewAlias)
        {
            // The alias combines the main group's key id with the view name. For example, group 5
            // and view "av_x" give "g5_av_x" before platform adjustment.
            string autoViewName = AutoViewNameGenerator.Generate(database, parameterGroup: mainGroup, table: parameterInfo.Table, extParameter: parameterInfo);
            autoViewAlias = AutoViewNameGenerator.GetAutoViewJoinAlias(database: database, autoViewName: autoViewName, parameterGroup: mainGroup);

            return autoViewName;
        }
    }
}
