/*
 * Adds to a search filter the SQL block that collects all parent objects without recursion, for
 * any database server except Firebird. PrepareCoreQueries reads the temp-table names and main
 * group from the shared filter result. It takes the database from the top-level composite query
 * builder and fills the stored "NonRecursiveAllParents" query template. It then preprocesses the
 * text and appends it to the non-recursive search query before calling the base preparation.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Server.Common.Validators;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Filters
{
    /// <summary>
    /// Представляет класс без рекурсии, который проверяет вышестоящие объекты
    /// </summary>
    internal sealed class NonRecursiveAllParents : NonRecursiveFilter
    {
        /// <summary>
        /// Инициализация экземпляра класса <see cref="NonRecursiveAllParents"/>
        /// </summary>
        /// <param name="filterResult">Результат фильтрации</param>
        /// <param name="context">Контекст параметров поиска</param>
        public NonRecursiveAllParents(
            RecursiveFilterResult filterResult,
            SearchFieldParameterContext context)
            : base(filterResult, context) { }

        /// <summary>
        /// Подготовка свойств фильтра
        /// </summary>
        public override void PrepareFilterProperties()
        {
            PrepareCommonFilterProperties();
        }

        /// <summary>
        /// Подготовка SQL-запросов
        /// </summary>
        public override void PrepareCoreQueries()
        {
            // Для СУБД Firebird этот класс не должен использоваться
            if (MainQuery.DatabaseServer == DatabaseServerType.Firebird)
                throw new InvalidOperationException();

            var names = FilterResult.Names;
            var mainGroup = FilterResult.MainGroup;

            string objectsTable = names.AppropriateObjectsTempTable;
            // Both a null TopParent and a builder of another type end here with an exception,
            // because the cast yields null in either case.
            var database = (MainQuery.TopParent as NonRecursiveCompositeQueryBuilder
                ?? throw new InvalidOperationException("TopParent is not NonRecursiveCompositeQueryBuilder")).Database;

            var reader = Context.Owner;
            Dictionary<string, object> customParameters = null;
            // These values go to the template by position, so their order must stay as is. A
            // digital structure name, when present, is added fourth.
            var arguments = new List<object>
            {
                database.Schema,
                objectsTable,
                names.RecursionLevelVariable
            };
            string digitalStructureName = reader.GetDigitalStructureName(mainGroup.Key.Id);
            // With no digital structure name, customParameters stays null and only the three base
            // arguments are passed.
            if (!string.IsNullOrEmpty(digitalStructureName))
            {
                customParameters = new Dictionary<string, object>
                {
                    ["WITH_DIGITAL_STRUCTURE"] = true
                };
                arguments.Add(digitalStructureName);
            }

            var queryText = RepositoryQueries.GetQuery(database, "NonRecursiveAllParents", SqlValidatorMode.None, false, arguments.ToArray());
            queryText = database.Preprocessor.PreprocessSql(queryText, customParameters);
            FilterResult.NonRecursiveSearchQuery.AddBlockQuery(new RawQuery(database, queryText, true), false);

            // This runs only after this class's block has been appended.
            base.PrepareCoreQueries();
        }
    }
}
