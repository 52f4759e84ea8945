/*
 * Clears ClientConfigurationName in the ClientConfigurationsForAutomaticUpdate table of the older
 * schema by writing an escaped empty string into it. A single named UPDATE does the work, and it
 * only touches rows whose ClientConfigurationId equals Guid.Empty, so every other row keeps its
 * name.
 */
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
		// The table and columns of the older version this step converts.
		private const string _tableClientConfigurationsForAutomaticUpdate = "ClientConfigurationsForAutomaticUpdate";
		private const string _fieldClientConfigurationName = "ClientConfigurationName";
		private const string _fieldClientConfigurationId = "ClientConfigurationId";

		#region Methods

		protected override void Run(DatabaseSession session)
		{
			DatabaseGateway database = session.Database;
			UpdateQueryBuilder query = UpdateQueryBuilder
				.Create(_tableClientConfigurationsForAutomaticUpdate, database)
				.SetQueryName("ClearDefaultClientConfigurationName");
			// The new value goes through database.Escape, as does the Guid in the filter, so the
			// builder receives both in the gateway's escaped form.
			query.SetFieldValue(query.Field(_fieldClientConfigurationName), database.Escape(string.Empty));
			// The filter column name is resolved through the gateway's naming, and when no row
			// matches, the update changes nothing.
			query
				.WithTerm(database.Naming.GetFieldName(_fieldClientConfigurationId), "=", database.Escape(Guid.Empty))
				.ExecuteNonQuery();
		}

		#endregion Methods

		#region Properties

		public override string ActionComment => Strings.Texts.ClearDefaultClientConfigurationNameAction;

		#endregion Properties
	}
}
