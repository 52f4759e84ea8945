using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using static SelroLia.DOCs.Data.ExtendedParameters;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Server.Common.Validators;
using SelroLia.DOCs.ServerResources;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    /// <summary>
    /// Builds batches that drop the automatic views of a parameter group, including the numbered
    /// split views.
    /// </summary>
    internal static class DropAutoViewsQueryBuilder
    {
        /// <summary>
        /// Создаёт batch с запросами на удаление ВСЕХ автоматических представлений на связанные с группой параметров таблицы значений параметров
        /// </summary>
        /// <param name="database"> Шлюз, для которого создаётся batch </param>
        /// <param name="parameterGroup"> Группа параметров, для которой создаётся batch </param>
        public static List<Batch> CreateDropAll(DatabaseGateway database, ParameterGroup parameterGroup)
        {
            if (database == null)
            {
                throw new ArgumentNullException(nameof(database));
            }

            if (parameterGroup == null)
            {
                throw new ArgumentNullException(nameof(parameterGroup));
            }

            var result = new List<Batch>();
            // Every value table is covered, whether or not the group has views on it.
            foreach (var tableName in AdvancedEnumsExtensions.EnumHelper<ValueTables>.AllValues)
            {
                var batch = CreateDropView(database, parameterGroup, tableName);
                result.Add(batch);
            }

            return result;
        }

        /// <summary>
        /// Создаёт batch с запросами на удаление НЕИСПОЛЬЗУЕМЫХ автоматических представлений
        /// </summary>
        /// <param name="database"> Шлюз, для которого создаётся batch </param>
        /// <param name="parameterGroup"> Группа параметров, для которой создаётся batch </param>
        public static List<Batch> CreateDropUnused(DatabaseGateway database, ParameterGroup parameterGroup)
        {
            if (database == null)
            {
                throw new ArgumentNullException(nameof(database));
            }

            if (parameterGroup == null)
            {
                throw new ArgumentNullException(nameof(parameterGroup));
            }

            // Tables still holding an extended parameter of the group keep their views.
            var usedTables = parameterGroup.Parameters
                                           .FindAll(parameter => parameter.IsExtended).Select(parameter => ((ExtendedParameterInfo)parameter).Table).Distinct().ToList();

            var unusedTables = AdvancedEnumsExtensions.EnumHelper<ValueTables>.AllValues.Except(usedTables).ToList();

            var result = new List<Batch>();
            foreach (var tableName in unusedTables)
            {
                var batch = CreateDropView(database, parameterGroup, tableName);
                result.Add(batch);
            }

            return result;
        }

        /// <summary>
        /// Создаёт batch с запросами на удаление автоматических представлений
        /// </summary>
        /// <param name="database"> Шлюз, для которого создаётся batch </param>
        /// <param name="parameterGroup"> Группа параметров, для которой создаётся batch </param>
        /// <param name="tableName"> Имя таблицы удаляемого представления в БД </param>
        public static Batch CreateDropView(DatabaseGateway database, ParameterGroup parameterGroup, ValueTables tableName)
        {
            ArgumentsValidator.ThrowIfDatabaseIsNull(database, null);
            ArgumentsValidator.ThrowIfParameterGroupIsNull(parameterGroup, null);

            // A table with no type alias on this server cannot have an automatic view here.
            if (string.IsNullOrEmpty(ExtendedParametersTablesHelper.GetTypeAlias(tableName, database.DatabaseServer)))
            {
                throw new InvalidOperationException(nameof(tableName));
            }

            string viewName = AutoViewNameGenerator.Generate(database, parameterGroup, tableName);

            var batch = new Batch(database)
            {
                Description = string.Format(ServerResources.Strings.Texts.AutoViewDelete, viewName)
            };

            // The loop is inclusive, so the unsuffixed view and every suffix up to this count are
            // dropped: a count of 2 drops the base name, "_1" and "_2".
            int maxSuffixIndex = ExtendedParametersTablesHelper.GetExtendedParametersViewsCount(database, parameterGroup, tableName);
            for (int suffixIndex = 0; suffixIndex <= maxSuffixIndex; ++suffixIndex)
            {
                var dropView = new DropViewQueryBuilder(database, (suffixIndex == 0) ? viewName : viewName + "_" + suffixIndex);
                batch.AddQuery(dropView);
            }
            return batch;
        }
    }
}
