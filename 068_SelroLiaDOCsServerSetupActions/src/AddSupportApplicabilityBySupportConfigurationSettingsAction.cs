/*
 * Turns on applicability support for every reference group that supports configuration settings
 * but not applicability, except the ApplicabilityInProducts system group. Each group is bracketed
 * by SetReferenceActivityStatus calls: (false, true) before the flag is saved and (true, false)
 * after. Access rights are then refreshed once for all changed ids.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    internal class AddSupportApplicabilityBySupportConfigurationSettingsAction : SetupAction
    {
        public AddSupportApplicabilityBySupportConfigurationSettingsAction()
        {
            ActionGuid = new Guid("B6B6E66C-F50F-4A55-90F9-CC0B7EBEC7D1");
            ActionComment = Texts.AddSupportApplicabilityBySupportConfigurationSettingsAction;
        }

        protected override void Run(DatabaseSession session)
        {
            var gateway = new ParameterGroupsGateway(session.Database, DefaultSession);
            var affectedParameterGroups = gateway.GetParameterGroups(ParameterGroupType.Reference).
                Where(x => x.SupportsConfigurationSettings && !x.SupportsApplicability && 
                x.Key.Guid != SystemParameterGroups.ApplicabilityInProducts).ToList();
            foreach (var reference in affectedParameterGroups)
            {
                gateway.SetReferenceActivityStatus(reference, null, false, true);
                // The group is reloaded by id, and the flag is set on that copy before it is
                // saved.
                var groupToUpdate = gateway.GetParameterGroup(reference.Key.Id, true);
                groupToUpdate.SupportsApplicability = true;
                gateway.SaveParameterGroup(groupToUpdate);
                gateway.SetReferenceActivityStatus(groupToUpdate, null, true, false);
            }
            // This is skipped when no group changed, so RefreshAccessRights is never given an
            // empty id list.
            if (affectedParameterGroups.Count > 0)
            {
                gateway.RefreshAccessRights(affectedParameterGroups.Select(x => x.Key.Id));
            }
        }
    }
}
