using System;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    /// <summary>
    /// Удаляет обработчики событий папок
    /// </summary>
    public class ClearGroupEventHandlersAction : SetupAction
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="groupGuids">Идентификаторы папок, у которых нужно удалить обработчики событий</param>
        public ClearGroupEventHandlersAction(params Guid[] groupGuids)
        {
            _groupGuids = groupGuids;
        }

        private Guid[] _groupGuids { get; set; }

        /// <summary>
        /// Тип событий, которые нужно удалить.
        /// <para>Если не задан, то будут удалены обработчики всех типов событий.</para>
        /// </summary>
        public EventType? EventType { get; set; }

        /// <inheritdoc />
        protected override void Run(DatabaseSession session)
        {
            // With no folder identifiers the action does nothing, so no unrestricted delete is
            // issued.
            if (_groupGuids == null || _groupGuids.Length == 0)
            {
                return;
            }

            // Folder guids are resolved to ids by a subquery, so unknown guids simply match
            // nothing.
            SelectQueryBuilder parameterGroupsQuery = SelectQueryBuilder.Create(SystemTables.ParameterGroups, Database);
            parameterGroupsQuery.AddField(ParameterGroups.PK);
            parameterGroupsQuery.WithOneOfTerm(ParameterGroups.Guid, _groupGuids);

            DeleteQueryBuilder deleteQuery = DeleteQueryBuilder.Create(SystemTables.EventHandlers, Database);
            // The event type filter is added only when EventType is set; otherwise handlers of
            // every type for these folders are deleted.
            deleteQuery.WithOneOfTerm(EventHandlers.GroupID, parameterGroupsQuery)
                .WithTermIf(EventType.HasValue, EventHandlers.Type, "=", () => (int)EventType)
                .ExecuteNonQuery();
        }

        /// <summary>
        /// Определяет, следует ли отображать действие
        /// </summary>
        public override bool Visible => false;

        /// <summary>
        /// Комментарий действия
        /// </summary>
        public override string ActionComment => Texts.ClearGroupEventHandlersAction;
    }
}
