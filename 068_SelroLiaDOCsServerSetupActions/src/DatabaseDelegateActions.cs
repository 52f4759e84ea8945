/*
 * Registers setup steps that run as database delegates. Add first registers the credential-view
 * rebuild and then an update on xAccessRights. The rebuild is also public on its own, so callers
 * can register just that step. Each delegate receives the database when the group runs it, not
 * when it is added.
 */
#nullable disable

using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.ServerSetup;
using Repository = SelroLia.DOCs.Queries.Repository;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    internal static class DatabaseDelegateActions
    {
        public static void Add(SetupActionGroup actionGroup)
        {
            AddRebuildCredentialViewsAction(actionGroup);

            actionGroup.Add(
                new DatabaseDelegateAction(database =>
                    {
                        // Sets ObjectID to 0 on every xAccessRights row whose AccessTypeID is 5.
                        // Running it again gives the same result, because those rows already hold
                        // 0.
                        UpdateQueryBuilder.Create(SystemTables.xAccessRights, database)
                            .SetFieldValue(xAccessRights.ObjectID, 0)
                            .WithTerm(xAccessRights.AccessTypeID, OperationType.Equal, 5)
                            .ExecuteNonQuery(false);
                    }));
        }

        public static void AddRebuildCredentialViewsAction(SetupActionGroup actionGroup)
        {
            actionGroup.Add(
                new DatabaseDelegateAction(database =>
                {
                    // The script is fetched by name for the current server type. The preprocessor
                    // then fills in the view names from the map before the finished text runs as
                    // one raw statement.
                    var preprocessorMap = CredentialAccessRightsConsts.GetViewNamesPreprocessorMap(database);
                    var sql = Repository.GetQuery(database.DatabaseServer, "Setup.SetupCredentialViews");
                    sql = database.Preprocessor.PreprocessSql(sql, preprocessorMap);

                    new RawQuery(database, sql).ExecuteNonQuery(false);
                }));
        }
    }
}
