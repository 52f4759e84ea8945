/*
 * Assigns a fixed default configurator Guid to every reference parameter group that supports
 * configuration settings but has an empty ConfiguratorGuid. The groups are read through the
 * gateway and then changed with one UPDATE on the parameter groups table, filtered by their
 * primary keys. Groups that already have a configurator keep it.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using ParameterGroupFields = SelroLia.DOCs.DatabaseObjects.Fields.ParameterGroups;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	class SetDefaultConfiguratorAction : SetupAction
	{
		private static readonly Guid _defaultConfiguratorGuid = new Guid("7db3493a-89cf-4783-bb2f-2234a7c27102");

		public SetDefaultConfiguratorAction()
		{
			this.ActionGuid = new Guid("8551EE72-66F8-414C-B868-49C3212866C0");
		}

		protected override void Run(DatabaseSession session)
		{
			var gateway = new ParameterGroupsGateway(Database, DefaultSession);

			var groups = gateway
				.GetParameterGroups(ParameterGroupType.Reference)
				.Where(x => x.SupportsConfigurationSettings && x.ConfiguratorGuid == Guid.Empty)
				.ToArray();

			UpdateQueryBuilder.Create(SystemTables.ParameterGroups, Database)
				.SetFieldValue(ParameterGroupFields.ConfiguratorGuid, Database.Escape(_defaultConfiguratorGuid))
				.WithOneOfTerm(ParameterGroupFields.PK, groups.Select(g => g.Key.Id))
				.ExecuteNonQuery();
		}
	}
}
