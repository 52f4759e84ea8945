using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseToolkit.Setup;
using Fields = SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    /// <summary>
    /// Класс создания триггера удаления записи из таблицы AccessGroups. По идентификаторам групп-прав етот триггер удаляет соответствующую запись из таблицы xAccessRights
    /// </summary>
    public class CreateAccessGroupsAfterDeleteTriggerAction : CreateTriggerAction
    {
        /// <summary>
        /// Конструктор объекта
        /// </summary>
        public CreateAccessGroupsAfterDeleteTriggerAction()
        {
        }

        /// <summary>
        /// Функция выполняет действия по созданию триггера
        /// </summary>
        /// <param name="session">Текущая сессия работы с базой данных</param>
        protected override void Run(DatabaseSession session)
        {
            // The finally block detaches the database from Query even when building or running the
            // trigger fails.
            try
            {
                const string deletedAlias = "deleted";

                SelectQueryBuilder sdeleted = SelectQueryBuilder.Create(deletedAlias, session.Database);
                sdeleted.AddField<AccessGroups>(Fields.AccessGroups.PK);

                DeleteQueryBuilder query = DeleteQueryBuilder.Create(SystemTables.xAccessRights.EnumToString(), session.Database);
                query.Where.AddOneOfTerm(Fields.xAccessRights.AccessGroupID, sdeleted);

                // The trigger fires after deletes on AccessGroups and removes the xAccessRights
                // rows whose GroupId is in the deleted set.
                Query = new CreateTriggerQueryBuilder(session.Database, SystemTables.AccessGroups.EnumToString(), SystemTables.AccessGroups.EnumToString() + "_AfterDelete",
                                    true, query, TriggerExecutionOrder.After, TriggerDMLType.Delete, sdeleted);

                Query.Database = session.Database;
                Query.ExecuteNonQuery(false);
            }
            finally
            {
                Query.Database = null;
            }
        }
    }
}
