/*
 * Moves two dialog pages, identified by fixed Guid names, from the default client to the
 * SelroLiaDOCs client. It first resolves the Macros parameter group id, then runs one update that
 * also requires the page to belong to that group, be external and still be marked Default.
 */
namespace SelroLia.DOCs.ServerSetup.Actions
{
	using System;
	using Common;
	using DatabaseObjects;
	using static DatabaseObjects.Fields;
	using Database.ChangingData;
	using Database.Select;
	using Data;
	using Data.Dialogs;
    using DatabaseObjects.Gateways;

    public class UpdateMacrosDialogPagesAction : SetupAction
	{
		protected override void Run(Database.DatabaseSession session)
		{
            // A missing Macros group stops the action with InvalidOperationException instead of
            // running the update without a group filter.
            int macrosGroupId = new ParameterGroupsGateway(Database, DefaultSession)
                .GetParameterGroup(SystemParameterGroups.Macros, true)?.Key.Id
                ?? throw new InvalidOperationException("Macros");

            var BuilderId = new Guid("E9D029CC-689E-4986-B33B-7D5709A7A944");
			var RunnerId = new Guid("CA7B7E47-85EB-42B9-B2DE-06FF117460F5");
            var NamesId = new[] { BuilderId, RunnerId };

            var type = DialogPageType.External;
		        
            var oldClientType = DialogPageClient.Default;
            var newClientType = DialogPageClient.SelroLiaDOCsClient;

			// The Name column is compared as a Guid against both ids. The UsedInClient = Default
			// term makes a rerun a no-op once pages are switched.
			UpdateQueryBuilder.Create(SystemTables.DialogPages, Database)
				.SetFieldValue(DialogPages.UsedInClient, (int)newClientType)
				.WithOneOfTerm(string.Empty, Field(DialogPages.Name), NamesId, ParameterTypeId.Guid)
				.WithTerm(DialogPages.GroupID, QueryConstants.Operation.Equal, macrosGroupId)
				.WithTerm(DialogPages.Type, QueryConstants.Operation.Equal, (int)type)
				.WithTerm(DialogPages.UsedInClient, QueryConstants.Operation.Equal, (int)oldClientType)
				.ExecuteNonQuery();
		}

        public override string ActionComment =>
			ServerResources.Strings.Texts.UpdateMacrosDialogPagesAction;
    }
}
