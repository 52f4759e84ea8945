/*
 * Re-publishes every reference parameter group that supports configuration settings by switching
 * it off and back on through ParameterGroupsGateway. ToList materializes the list before the loop,
 * so the set of groups is fixed before their status starts changing inside it. Each group goes
 * through two status calls in a set order, with a fresh read from the database between them. The
 * action is hidden from the setup list.
 */
namespace SelroLia.DOCs.ServerSetup.Actions
{
    using System.Linq;
    using SelroLia.DOCs.Data;
    using SelroLia.DOCs.Database;
    using SelroLia.DOCs.DatabaseObjects.Gateways;
    using SelroLia.DOCs.ServerSetup.Actions;
    using SelroLia.DOCs.Server.Common.Actions;

    using ServerResources = ServerResources.Strings.Texts;

    internal class UpdateConfigurationSettingsFieldsAction : SetupAction
    {
        public UpdateConfigurationSettingsFieldsAction()
        {
        }

        protected override void Run(DatabaseSession session)
        {
            var gateway = new ParameterGroupsGateway(session.Database, DefaultSession);

            foreach (var hierarchyGroup in gateway.GetParameterGroups(ParameterGroupType.Reference)
                                                  .Where(x => x.SupportsConfigurationSettings)
                                                  .ToList())
            {
                // Так как при изменении справочника, его свойства редактируются в базе, то необходимо отредактировать версию редактора
                // Для того, чтобы при запуске любого клиента показывалось обновление типа
                gateway.SetReferenceActivityStatus(hierarchyGroup,
                                                   null,
                                                   activate: false,
                                                   refreshAccessRights: true);
                // Reloads the group by id after deactivation, so reactivation works on its current
                // database state rather than on the object read before the first call.
                var reference = gateway.GetParameterGroup(hierarchyGroup.Key.Id);

                gateway.SetReferenceActivityStatus(reference,
                                                   null,
                                                   activate: true,
                                                   refreshAccessRights: false);
            }
        }

        public override bool Visible => false;

        public override string ActionComment => ServerResources.UpdateConfigurationSettingsFieldsAction;
    }
}
