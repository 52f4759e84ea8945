using System;
using System.Data.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Queries;
using SelroLia.DOCs.DatabaseToolkit.Setup;
using SelroLia.DOCs.Queries;
using Repository = SelroLia.DOCs.Queries.Repository;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    /// <summary>
    /// Класс выполнения удаления дубликатов записей из таблицы ObjectStages. 
    /// </summary>
    public class ObjectStagesDeduplicateAction : SetupAction
    {
        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public ObjectStagesDeduplicateAction()
        { }

        /// <summary>
        /// Видимость действия на экране
        /// </summary>
        public override bool Visible
        {
            get { return false; }
        }

        /// <summary>
        /// Функция выполняет запрос на удаление дубликатов записей из таблицы ObjectStages
        /// </summary>
        /// <param name="session">Текущая сессия работы с базой данных</param>
        protected override void Run(DatabaseSession session)
        {
            
            // All three access tables must exist; if any is missing, the deduplication is skipped.
            if (!TableExistsQuery.TableExists(SystemTable.AccessGroups.EnumToString(), session.Database))
                return;

            if (!TableExistsQuery.TableExists(SystemTable.ParameterGroups.EnumToString(), session.Database))
                return;

            if (!TableExistsQuery.TableExists(SystemTable.xAccessRights.EnumToString(), session.Database))
                return;

            DatabaseGateway database = session.Database;
            string query = Repository.GetQuery(database.DatabaseServer, "Converter.Accesses.ObjectStagesDeduplicate");
            // The same deduplication query is run a second time.
            database.ExecuteNonQuery(query);
            database.ExecuteNonQuery(query);
        }
    }
}
