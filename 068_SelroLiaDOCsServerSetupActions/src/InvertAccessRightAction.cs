/*
 * Setup step that flips the Enable flag of one access command for every access group of one type.
 * A left-join select reads each group of that type together with its row for the command. Rows
 * that have a command entry and positive ids are kept. One UPDATE per kept row then sets Enable to
 * the opposite value, so running the step twice restores the original flags.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using Fields = SelroLia.DOCs.DatabaseObjects.Fields;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    class InvertAccessRightAction: SetupAction
    {
        private readonly AccessCommandType _accessType;
        private readonly AccessCommandId _accessCommand;

        public InvertAccessRightAction(AccessCommandId accessCommand, AccessCommandType accessType)
        {
            _accessType = accessType;
            _accessCommand = accessCommand;
        }

        protected override void Run(DatabaseSession session)
        {
            InvertAccessRightProcessing(session.Database);
        }

        /// <summary>
        /// Column 0 is the command id, 1 the group key and 2 the Enable value; they are read by
        /// position below, so the AddField order must stay as it is.
        /// </summary>
        void InvertAccessRightProcessing(DatabaseGateway database)
        {
            DatabaseNaming dn = database.Naming;
            var query = SelectQueryBuilder.Create(SystemTables.AccessGroups, database)
                .AddField(dn.GetFieldName(Fields.AccessGroupCommands.CommandID))
                .AddField(dn.GetFieldName(Fields.AccessGroups.PK))
                .AddField(dn.GetFieldName(Fields.AccessGroupCommands.Enable))
                .WithTerm(dn.GetFieldName(Fields.AccessGroups.TypeID), "=", (int)this._accessType);

            // Both the group match and the command id sit in the ON clause, so groups lacking a
            // row for the command still come back, with nulls in columns 0 and 2.
            var joinBlock = query.AddJoin(dn.GetTableName(SystemTables.AccessGroupCommands), JoinType.LeftOuter).On;
            joinBlock.AddTerm(dn.GetFieldName(Fields.AccessGroups.PK), "=",
                dn.GetFieldName(Fields.AccessGroupCommands.GroupID));
            joinBlock.AddTerm(dn.GetFieldName(Fields.AccessGroupCommands.CommandID), "=", (int)this._accessCommand);

            var colAccessCommandId = dn.GetFieldName(Fields.AccessGroupCommands.CommandID);
            var colAccessGroupId = dn.GetFieldName(Fields.AccessGroupCommands.GroupID);
            var colEnable = dn.GetFieldName(Fields.AccessGroupCommands.Enable);

            var rights = new List<(int commandId, int groupId, bool enable)>();
            using (var reader = query.ExecuteReader())
            {
                while (reader.Read())
                {                    
                    // The null rows are groups with no entry for the command; skipping them means
                    // the action never creates rights, it only flips existing ones.
                    if (reader.IsDBNull(0) || reader.IsDBNull(2))
                        continue;
                    var commandId = reader.GetInt32(0);
                    var groupId = reader.GetInt32(1);
                    // Enable is compared with 1. A stored value other than 0 or 1 reads as
                    // disabled, but it matches neither WHERE below, so it is left unchanged.
                    var enable = reader.GetInt32(2) == 1;                    
                    if (commandId > 0 && groupId > 0)
                        rights.Add((commandId, groupId, enable));
                }
            }
            // The WHERE repeats the old Enable value, so a row is flipped only if it still holds
            // what was read; for example, group 5, command 12 with Enable 1 becomes Enable 0. The
            // command and group ids are rewritten with their own values.
            rights.ForEach(x =>
            {
                UpdateQueryBuilder.Create(SystemTables.AccessGroupCommands ,database)
                    .SetFieldValue(colAccessCommandId, x.commandId)
                    .SetFieldValue(colAccessGroupId, x.groupId)
                    .SetFieldValue(colEnable, x.enable ? 0 : 1)
                    .WithTerm(colAccessCommandId, "=", x.commandId)
                    .WithTerm(colAccessGroupId, "=", x.groupId)
                    .WithTerm(colEnable, "=", x.enable ? 1 : 0)
                    .ExecuteNonQuery();
                    });
           
                }

        // Слишком опасная операция для UI-я!!!
        public override bool Visible => false;

        public override string ActionComment => Strings.Texts.InvertAccessRightAction;
    }     
}
