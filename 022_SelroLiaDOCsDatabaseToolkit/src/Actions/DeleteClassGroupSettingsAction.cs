/*
 * Clears the settings record that links a class and a parameter group, all three given by GUID.
 * Run loads the group and stops if it is missing. It then resolves the class GUID to its record id
 * and writes a ClassGroupSettings entry with the settings GUID and null Data through the classes
 * gateway.
 */
using System;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    public class DeleteClassGroupSettingsAction: SetupAction
    {
        #region Fields

        private Guid _classGuid;
        private Guid _groupGuid;
        private Guid _settingsGuid;

        #endregion

        #region Constructor

        public DeleteClassGroupSettingsAction(Guid classId, Guid groupId, Guid settingsId)
        {
            _classGuid = classId;
            _groupGuid = groupId;
            _settingsGuid = settingsId;
        }

        #endregion

        protected override void Run(DatabaseSession session)
        {
            ParameterGroup parameterGroup = new ParameterGroupsGateway(Database, DefaultSession)
                    .GetParameterGroup(_groupGuid, false, true);
            if (parameterGroup == null)
            {
                return;
            }
            ClassesGateway классGateway = new ClassesGateway(Database, DefaultSession);
            
            // The class record id comes from matching the Guid column of the classes table and
            // reading its PK column.
            int classId = классGateway.GetRecordId<DatabaseObjects.SystemTables, DatabaseObjects.Fields.Classes,
                DatabaseObjects.Fields.Classes>(DatabaseObjects.SystemTables.Classes,
                DatabaseObjects.Fields.Classes.PK, DatabaseObjects.Fields.Classes.Guid, _classGuid);
            // Data is set to null, and the entry carries the group's numeric key rather than its
            // GUID.
            классGateway.SetClassGroupSettings(new ClassGroupSettings()
                {
                    Id = _settingsGuid,
                    ClassId = classId,
                    GroupId = parameterGroup.Key.Id,
                    Data = null
                });
        }

        public override bool Visible
        {
            get { return false; }
        }
    }
}
