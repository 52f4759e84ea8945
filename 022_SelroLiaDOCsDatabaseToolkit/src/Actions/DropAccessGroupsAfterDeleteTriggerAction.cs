/*
 * Removes the AccessGroups after-delete trigger from the database. Run stores a
 * DropTriggerQueryBuilder in the inherited Query property and attaches the session's gateway to
 * it. It then executes the drop and, on success or failure, detaches the gateway again.
 */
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
    /// Класс удаляющий триггер
    /// </summary>
    public class DropAccessGroupsAfterDeleteTriggerAction : DropTriggerAction
    {
        /// <summary>
        /// Конструктор объекта по умолчанию
        /// </summary>
        public DropAccessGroupsAfterDeleteTriggerAction()
        {
        }

        /// <summary>
        /// Функция выполняет удаление триггера
        /// </summary>
        /// <param name="session">Текущая сессия работы с базой данных</param>
        protected override void Run(DatabaseSession session)
        {
            try
            {
                const string deletedAlias = "deleted";

                SelectQueryBuilder sdeleted = SelectQueryBuilder.Create(deletedAlias, session.Database);
                sdeleted.AddField<AccessGroups>(Fields.AccessGroups.PK);

                DeleteQueryBuilder query = DeleteQueryBuilder.Create<SystemTable>(SystemTable.xAccessRights, session.Database);
                query.Where.AddOneOfTerm(Fields.xAccessRights.AccessGroupID, sdeleted);

                // The trigger name is the AccessGroups table name plus "_AfterDelete", the same
                // name the create action builds. The two actions stay paired only while both
                // derive the name this way.
                Query = new DropTriggerQueryBuilder(session.Database, SystemTable.AccessGroups.EnumToString() + "_AfterDelete", TriggerType.DML);
                Query.Database = session.Database;
                Query.ExecuteNonQuery(false);
            }
            finally
            {
                // Clearing Database in finally means Query holds no reference to the session's
                // gateway after the step ends, whether or not the drop succeeded.
                Query.Database = null;
            }
        }
    }
}
