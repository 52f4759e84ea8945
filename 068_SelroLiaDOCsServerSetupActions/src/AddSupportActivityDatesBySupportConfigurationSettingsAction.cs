/*
 * Turns on activity-date support for every reference group that supports configuration settings
 * but not activity dates. Each group is switched with SetReferenceActivityStatus(false, true)
 * before the flag is saved and with (true, false) after it. Access rights are refreshed once, for
 * all changed groups, at the end.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    internal class AddSupportActivityDatesBySupportConfigurationSettingsAction : SetupAction
    {
        public AddSupportActivityDatesBySupportConfigurationSettingsAction()
        {
            ActionGuid = new Guid("0FA80CA2-B101-46D3-A64F-2F40355B26D9");
            ActionComment = Texts.AddSupportActivityDatesBySupportConfigurationSettingsAction;
        }

        protected override void Run(DatabaseSession session)
        {
            var gateway = new ParameterGroupsGateway(session.Database, DefaultSession);
            // ToList evaluates the filter once, so the loop and the Count check below see the same
            // groups.
            var affectedParameterGroups = gateway.GetParameterGroups(ParameterGroupType.Reference).
                Where(x => x.SupportsConfigurationSettings && !x.SupportsActivityDates).ToList();
            foreach (var reference in affectedParameterGroups)
            {
                gateway.SetReferenceActivityStatus(reference, null, false, true);
                // The group is reloaded by id, and the flag is set on that fresh copy instead of
                // on the list instance.
                var groupToUpdate = gateway.GetParameterGroup(reference.Key.Id, true);
                groupToUpdate.SupportsActivityDates = true;
                gateway.SaveParameterGroup(groupToUpdate);
                gateway.SetReferenceActivityStatus(groupToUpdate, null, true, false);
            }
            if (affectedParameterGroups.Count > 0)
            {
                gateway.RefreshAccessRights(affectedParameterGroups.Select(x => x.Key.Id));
            }
        }
    }
}
