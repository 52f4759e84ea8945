using System;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.FluentAPI;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;
using Fields = SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	internal class ClearDefaultClientConfigurationNameAction : SetupAction
	{
		#region Methods

		protected override void Run(DatabaseSession session)
		{
			DatabaseGateway database = session.Database;
			UpdateQueryBuilder
				.Create(SystemTables.ClientConfigurationsForAutomaticUpdate, database)
				.SetQueryName("ClearDefaultClientConfigurationName")
				.WithSetFieldValue(Fields.ClientConfigurations.ClientConfigurationName, database.Escape(string.Empty))
				.WithTerm(Fields.ClientConfigurations.ClientConfigurationId, "=", database.Escape(Guid.Empty))
				.ExecuteNonQuery();
		}

		#endregion Methods

		#region Properties

		public override string ActionComment => Strings.Texts.ClearDefaultClientConfigurationNameAction;

		#endregion Properties
	}
}
