/*
 * Builds the SQL batches that create automatic views over the extended parameters of a parameter
 * group. Create groups the extended parameters by storage table and, when one parameter is being
 * saved, merges it and its aliases into that table's list. It then splits each table's parameters
 * into chunks no wider than the server's view column limit. AddView fills an
 * AutoViewCreateParameters template, lets the per-server Prepare method set the column lists, and
 * turns a repository query into a RawQuery. Batches that end up empty are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Objects;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Server.Common.Validators;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    internal static class CreateAutoViewsQueryBuilder
    {
        /// <summary>
        /// Returns one batch per column chunk per table. Passing parameterInfo limits the work to
        /// that parameter's table. Passing deletedParameterId leaves that parameter out of the
        /// views.
        /// </summary>
        public static List<Batch> Create(DatabaseGateway database, ParameterGroup parameterGroup, ExtendedParameterInfo parameterInfo = null, int? deletedParameterId = null)
        {
            if (database == null)
            {
                throw new ArgumentNullException(nameof(database));
            }

            if (parameterGroup == null)
            {
                throw new ArgumentNullException(nameof(parameterGroup));
            }

            if (!parameterGroup.SupportsExtendedParameters)
            {
                throw new InvalidOperationException(string.Format(ServerResources.Strings.Texts.ExtendedParametersNotSupportedByGroup, parameterGroup.Caption));
            }

            var parameters = parameterGroup.Parameters;
            // Nothing to build when no new parameter is given and the group holds no extended
            // parameter. This also means the First call below always finds a group.
            if (parameterInfo == null && !(parameters?.Any(x => x.IsExtended) ?? false))
            {
                return new List<Batch>();
            }

            var batches = new List<Batch>();

            var deletedParameterIdValue = deletedParameterId ?? 0;
            var extendedParameters = (parameters ?? Enumerable.Empty<ParameterInfo>()).Where(x => x.IsExtended);

            IEnumerable<List<ParameterInfo>> parametersTable;
            if (parameterInfo != null)
            {
                // With a given parameter, only its table is rebuilt. The array holds this one
                // list, so the edits made to columnParameters below are seen by the loop.
                parametersTable = new[]
                {
                    extendedParameters.Where(x => (x as ExtendedParameterInfo).Table == parameterInfo.Table)
                                      .ToList()
                };
            }
            else
            {
                // The grouping is lazy and is only edited when parameterInfo is null, so
                // enumerating it again in the loop is harmless.
                parametersTable = extendedParameters.GroupBy(x => (x as ExtendedParameterInfo).Table,
                                                             (key, group) => group.ToList());
            }

            var columnParameters = parametersTable.First();

            if (parameterInfo != null)
            {
                // Drops the stored copy of the parameter and any alias built on it, so the new
                // definition and its current aliases replace them rather than being added twice.
                columnParameters.RemoveAll(x => x.Key.Guid == parameterInfo.Key.Guid ||
                                                x is AliasedParameterInfo t && t.MasterAttributeKey.Guid == parameterInfo.Key.Guid);

                columnParameters.Add(parameterInfo);

                if (parameterInfo.HasAnyAlias)
                {
                    // Links with an empty alias get no aliased column.
                    foreach (var referenceLink in parameterInfo.Aliases.Where(referenceLink => !string.IsNullOrEmpty(referenceLink.Alias)))
                    {
                        var item = AliasedParameterInfo.Create(parameterInfo, referenceLink);

                        if (!columnParameters.Contains(item))
                        {
                            columnParameters.Add(item);
                        }
                    }
                }
            }

            foreach (var parameterArray in parametersTable)
            {
                // Example: with a limit of 100 and 250 sorted parameters, the loop yields chunks
                // of 100, 100 and 50.
                var bunchSize = database.Features.MaxColumnsCountInView;
                var offset = 0;
                var n = 0;
                var bunchIndex = 0;

                // Sorting by Id keeps column order stable, so each chunk maps to the same view
                // every time it is rebuilt. Without a deleted id, 0 is used as the id to exclude.
                var sortKeys = parameterArray.Where(x => x.Key.Id != deletedParameterIdValue)
                                             .OrderBy(x => x.Key.Id)
                                             .ToList();

                var parameterSubArray = sortKeys.Skip(offset)
                                                .Take(bunchSize)
                                                .ToList();
                n = parameterSubArray.Count;

                while (n > 0)
                {
                    var batch = new Batch(database)
                    {
                        Description = string.Format(ServerResources.Strings.Texts.AutoViewCreate, ((ExtendedParameterInfo)sortKeys[0]).Table)
                    };
                    // The first chunk keeps the generated view name, and later chunks get "_1",
                    // "_2", and so on.
                    var prefix = (bunchIndex == 0) ? string.Empty : $"_{bunchIndex}";
                    AddView(batch, parameterGroup, parameterSubArray, prefix);
                    // AddView may leave the batch without a query on SQL Server, and such batches
                    // are not returned.
                    if (!batch.IsEmpty)
                    {
                        batches.Add(batch);
                    }

                    offset += n;
                    bunchIndex++;

                    parameterSubArray = sortKeys.Skip(offset)
                                                .Take(bunchSize)
                                                .ToList();

                    n = parameterSubArray.Count;
                }
            }
            return batches;
        }

        /// <summary>
        /// Appends at most one create-view query to the batch, built from the parameters of one
        /// chunk.
        /// </summary>
        private static void AddView(Batch batch, ParameterGroup parameterGroup, List<ParameterInfo> parameters, string viewSuffix = "")
        {
            var database = batch.Database;
            var isMsSql = database.DatabaseServer == DatabaseServerType.SqlServer;
            // Only the first parameter's type is checked, and a Boolean type selects the Bit query
            // variant on SQL Server.
            var isView = parameters[0].ParameterType == ParameterTypeId.Boolean;

            var viewParameters = CreateViewParametersTemplate(database, parameterGroup, parameters);
            viewParameters.ViewName += viewSuffix;

            switch (database.DatabaseServer)
            {
                case DatabaseServerType.SqlServer:
                    PrepareParametersMsSql(viewParameters);
                    break;

                case DatabaseServerType.PostgreSql:
                    PrepareParametersPostgreSql(parameters, viewParameters);
                    break;

                case DatabaseServerType.Oracle:
                    PrepareParametersOracle(viewParameters);
                    break;

                default:
                    // Any server other than the three handled throws before a query is built.
                    throw new PlatformNotSupportedException(database.DatabaseServer.ToString());
            }

            var viewParametersValues = viewParameters.CreateQueryParameters(database);
            var viewAlias = "ExtendedParametersAutoView";

            if (isMsSql)
            {
                if (isView)
                {
                    viewAlias = "ExtendedParametersAutoViewBit";
                }

                // When this check returns true, the method returns with nothing added, so the
                // batch stays empty.
                if (DatabaseObjectExistQueries.CheckViewExists(database, viewAlias))
                {
                    return;
                }
            }

            // The repository query named by viewAlias is filled with the view parameter values,
            // and SQL validation is turned off for it.
            string query = RepositoryQueries.GetQuery(database, viewAlias, SqlValidatorMode.None, viewParametersValues);
            batch.AddQuery(new RawQuery(database, query));
        }

        /// <summary>
        /// Fills the fields shared by every server. The per-server column lists are set later by
        /// the Prepare methods.
        /// </summary>
        private static AutoViewCreateParameters CreateViewParametersTemplate(DatabaseGateway database,
                                                                             ParameterGroup parameterGroup,
                                                                             List<ParameterInfo> parameters)
        {
            var viewParameters = new AutoViewCreateParameters
            {
                Platform = database.DatabaseServer,

                Schema = database.Schema,
                Table = (parameters[0] as ExtendedParameterInfo).Table,

                ReferenceId = parameterGroup.Key.Id,
                ExtendedParameteresValuesSetNumber = parameterGroup.ExtendedParametersStorage?.Key?.Id ?? ExtendedParametersStorage.DefaultValuesStorage.Key.Id,

                ParameterIds = parameters.ConvertAll(x => x.Key.Id).Distinct().ToList()
            };

            // The name comes from the group and table only, so AddView appends the chunk suffix
            // afterwards.
            viewParameters.ViewName = AutoViewNameGenerator.Generate(database, parameterGroup, viewParameters.Table);

            return viewParameters;
        }

        private static void PrepareParametersMsSql(AutoViewCreateParameters createViewParameters)
        {
            createViewParameters.ColumnNames = createViewParameters.ParameterIds.JoinCollection(x => MsSqlExtensions.AddBracketsForced($"{x}"));
        }

        private static void PrepareParametersPostgreSql(List<ParameterInfo> parameters, AutoViewCreateParameters createViewParameters)
        {
            // Every column gets the database type of the first parameter, which holds because a
            // chunk comes from one table.
            var anyParameter = (ExtendedParameterInfo)parameters.First();
            var parameterDbType = PostgreSqlExtensions.GetDbType(anyParameter.ParameterType, anyParameter.Length);

            // The column list uses bare ids with the given separator and wrapping strings instead
            // of bracketed names.
            createViewParameters.ColumnNames = createViewParameters.ParameterIds.JoinCollection(x => $"{x}",
                                                                                                "", ",", "('", "')");

            // The typed and select lists come from the parameters themselves, not the distinct id
            // list, with each id bracketed.
            createViewParameters.ColumnTypedNames = parameters.JoinCollection(x => PostgreSqlExtensions.AddBracketsForced($"{x.Key.Id}") + " " + parameterDbType);
            createViewParameters.SelectColumnNames = parameters.JoinCollection(x => PostgreSqlExtensions.AddBracketsForced($"{x.Key.Id}"));
        }

        private static void PrepareParametersOracle(AutoViewCreateParameters createViewParameters)
        {
            createViewParameters.ColumnNames = createViewParameters.ParameterIds.JoinCollection(x => OracleExtensions.AddBracketsForced($"{x}"));
        }
    }
}
