/*
 * Clears the settings a class holds within one reference group. It writes a ClassGroupSettings
 * entry with the given settings Guid and null Data. Run stops quietly if the group Guid resolves
 * to no group. Otherwise it reads the class's numeric id by Guid from the Classes table and passes
 * both numeric ids to SetClassGroupSettings. Visible returns false.
 */
using System;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;
using ClassGroupSettings = SelroLia.DOCs.Data.ClassGroupSettings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class DeleteClassGroupSettingsAction : SetupAction
    {
        private Guid _classGuid;
        private Guid _groupGuid;
        private Guid _settingsGuid;
        

        public DeleteClassGroupSettingsAction(Guid classId, Guid groupId, Guid settingsId)
        {
            _classGuid = classId;
            _groupGuid = groupId;
            _settingsGuid = settingsId;
        }
        

        protected override void Run(DatabaseSession session)
        {
            var pGateway = new ParameterGroupsGateway(Database, DefaultSession);
            ParameterGroup reference = pGateway.GetParameterGroup(_groupGuid, true);

            if (reference == null)
            {
                return;
            }

            var classesGateway = new ClassesGateway(Database, DefaultSession);
            // The class id is looked up by Guid and placed in the settings without being checked
            // here.
            int classId = classesGateway.GetRecordId(SystemTables.Classes, Classes.PK, Classes.Guid, _classGuid); 

            // Removal is expressed as saving this settings Id for the class and group with Data
            // set to null. No separate delete call is made.
            var settings = new ClassGroupSettings()
            {
                Id = _settingsGuid,
                ClassId = classId,
                GroupId = reference.Key.Id,
                Data = null
            };

            classesGateway.SetClassGroupSettings(settings);
        }


        public override bool Visible
        {
            get { return false; }
        }


        public override string ActionComment
        {
            get { return Strings.Texts.DeleteClassGroupSettingsAction; }
        }
    }
}
