/*
 * Recreates each link row of the action-to-company link group in the company-to-action link group,
 * with master and slave IDs swapped. All source rows are buffered first. Each buffered link is
 * then inserted unless the target group already holds its master/slave pair. If either group is
 * absent the action does nothing, and the source rows are left in place.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class ConvertActionToCompanyLinkAction : SetupAction
    {
        protected override void Run(DatabaseSession session)
        {
            ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(Database, DefaultSession);
            ParameterGroup actionToCompanyLink = parameterGroupsGateway.GetParameterGroup(_actionToCompanyLinkGuid, false, false);
            ParameterGroup companyToActionLink = parameterGroupsGateway.GetParameterGroup(_companyToActionsLinkGuid, false, false);
            if (actionToCompanyLink == null || companyToActionLink == null)
                return;
            // The field order here fixes the ordinals read below: MasterID is 0, SlaveID 1, then
            // AddedClientViewID 2 through Context 6.
            var actionToCompanyLinkSelectQuery = SelectQueryBuilder.Create(actionToCompanyLink, Database)
                .AddField(LinkSystemFields.MasterID)
                .AddField(LinkSystemFields.SlaveID)
                .AddField(LinkSystemFields.AddedClientViewID)
                .AddField(LinkSystemFields.DeletedClientViewID)
                .AddField(LinkSystemFields.CreatedChangelistID)
                .AddField(LinkSystemFields.DeletedChangelistID)
                .AddField(LinkSystemFields.Context);
            List<LinkInfo> linksInfo = new List<LinkInfo>();
            // Every row is read into memory first, so the reader is disposed before the per-link
            // select and insert queries run.
            using (DbDataReader reader = actionToCompanyLinkSelectQuery.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Ordinals 0 and 1 are crossed, so a source row with MasterID 10 and SlaveID
                    // 20 yields MasterID 20 and SlaveID 10. Context is read with GetValue, so a
                    // database null arrives as DBNull rather than a typed value.
                    LinkInfo linkInfo = new LinkInfo()
                    {
                        MasterID = reader.GetInt32(1),
                        SlaveID = reader.GetInt32(0),
                        AddedClientViewID = reader.GetInt32(2),
                        DeletedClientViewID = reader.GetInt32(3),
                        CreatedChangelistID = reader.GetInt32(4),
                        DeletedChangelistID = reader.GetInt32(5),
                        Context = reader.GetValue(6)
                    };
                    linksInfo.Add(linkInfo);
                }
            }
            foreach (var linkInfo in linksInfo)
            {
                // The duplicate check looks only at the master/slave pair. An existing target link
                // with that pair is left untouched even if its view, changelist or context values
                // differ.
                var alreadyExistsQuery = SelectQueryBuilder.Create(companyToActionLink, Database)
                    .WithTerm(LinkSystemFields.MasterID, "=", linkInfo.MasterID)
                    .WithTerm(LinkSystemFields.SlaveID, "=", linkInfo.SlaveID);
                int alreadyExistsCount = alreadyExistsQuery.ExecuteInt();
                // A result of zero or less means the pair is absent and the link is inserted; any
                // positive result skips it.
                if (alreadyExistsCount <= 0)
                {
                    var insertQuery = InsertQueryBuilder.Create(companyToActionLink, Database)
                        .SetFieldValue(LinkSystemFields.MasterID, linkInfo.MasterID)
                        .SetFieldValue(LinkSystemFields.SlaveID, linkInfo.SlaveID)
                        .SetFieldValue(LinkSystemFields.AddedClientViewID, linkInfo.AddedClientViewID)
                        .SetFieldValue(LinkSystemFields.DeletedClientViewID, linkInfo.DeletedClientViewID)
                        .SetFieldValue(LinkSystemFields.CreatedChangelistID, linkInfo.CreatedChangelistID)
                        .SetFieldValue(LinkSystemFields.DeletedChangelistID, linkInfo.DeletedChangelistID);
                    // Only Context is escaped, as NVarChar, because its value arrives as an
                    // untyped object; the integer fields are set directly.
                    insertQuery.SetFieldValue(LinkSystemFields.Context, insertQuery.Escape(linkInfo.Context, ParameterTypeId.NVarChar));

                    insertQuery.ExecuteNonQuery();
                }
            }
        }

        public override bool Visible => false;

        public override string ActionComment => ServerResources.Strings.Texts.ConvertActionToCompanyLinkAction;
        
        /// <summary>
        /// These are the fixed identifiers of the source (action-to-company) and target
        /// (company-to-action) link groups looked up in Run.
        /// </summary>
        private static readonly Guid _actionToCompanyLinkGuid = new Guid("ed5570c2-45bd-4023-aa0b-d452f5902ecf");
        private static readonly Guid _companyToActionsLinkGuid = new Guid("5cab304c-50b6-4435-afdd-2c98ccfa8899");
        private class LinkInfo
        {
            public int MasterID { get; set; }
            public int SlaveID { get; set; }
            public int AddedClientViewID { get; set; }
            public int DeletedClientViewID { get; set; }
            public int CreatedChangelistID { get; set; }
            public int DeletedChangelistID { get; set; }
            public object Context { get; set; }
        }
    }
}
