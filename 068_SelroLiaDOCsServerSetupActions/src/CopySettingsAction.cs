/*
 * Copies one parameter group's view settings from a source interface to a destination interface.
 * The group's record id is looked up by its GUID, and the action does nothing when the id is below
 * 1. Each matching settings object gets a new Id and the destination interface, then is saved as a
 * new copy, while the source settings remain in place.
 */
using System;
using System.Linq;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class CopySettingsAction : SetupAction
    {
        private Guid _groupGuid;
        private readonly string _sourceInterface;
        private readonly string _destInterface;

        public CopySettingsAction(Guid groupGuid, string sourceInterface, string destInterface)
        {
            _groupGuid = groupGuid;
            _sourceInterface = sourceInterface;
            _destInterface = destInterface;
        }

        protected override void Run(DatabaseSession session)
        {
            var settingsGateway = new SettingsGateway(session.Database, DefaultSession);
            var groupId = settingsGateway.GetRecordId(SystemTables.ParameterGroups, ParameterGroups.PK,
                ParameterGroups.Guid, _groupGuid);

            if (groupId < 1)
            {
                return;
            }

            // ToList fixes the set of settings first, so changing Interface inside the loop cannot
            // change which items the filter returns.
            var settingsForCopy = settingsGateway.GetExportSettings(groupId).Where(s => s.IsView && s.Interface == _sourceInterface).ToList();

            foreach (var settings in settingsForCopy)
            {
                // A fresh Id makes the save create a copy instead of overwriting the source
                // settings.
                settings.Id = Guid.NewGuid();
                settings.Interface = _destInterface;
                settingsGateway.SaveSettings(settings, true);
            }
        }

        public override bool Visible => false;

        public override string ActionComment => Strings.Texts.CopySettingsAction;
    }
}
