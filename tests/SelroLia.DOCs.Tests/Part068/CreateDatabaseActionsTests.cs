/*
 * Builds the create-database step group for a platform without touching a server, then checks its
 * order and the maintenance scripts it includes. Generate sets only the platform and a
 * configuration file path under the temp folder before calling the factory. OptimizationScripts
 * cuts each MaintenanceScriptsAction name down to the part from "Maintenance.Optimization" on,
 * keeping the group's order.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.ServerSetup.Actions;
using Xunit;

namespace SelroLia.DOCs.Tests.Part068
{
	/// <summary>
	/// The steps that create a new database: system objects in order (sequences, tables, stored
	/// logic, access groups, scheduler defaults) and the maintenance optimization scripts that each
	/// platform gets.
	/// </summary>
	public class CreateDatabaseActionsTests
	{
		private static SetupActionGroup Generate(DatabaseServerType platform)
		{
			var configuration = new SetupConfiguration();
			configuration.Database.Platform = platform;
			configuration.Context.ConfigurationFilePath = Path.Combine(Path.GetTempPath(), "setup", "Setup.config");
			return ActionsCreateDatabaseFactory.GenerateCreateDatabaseActions(configuration);
		}

		private static List<string> OptimizationScripts(SetupActionGroup group) =>
			group.OfType<MaintenanceScriptsAction>().Select(a => a.Name.Substring(a.Name.IndexOf("Maintenance.Optimization"))).ToList();

		[Fact]
		public void PostgreSqlDatabaseGetsSystemObjectsThenOnlyOptimizationScript13()
		{
			var group = Generate(DatabaseServerType.PostgreSql);
			var steps = group.ToList();

			// The sequences group comes first and the scheduler defaults after the access groups
			// and windows.
			Assert.IsType<SetupActionGroup>(steps[0]);
			// The predicate accepts any item, so this only requires at least one
			// CreateSequenceAction in the first group.
			Assert.Contains(((SetupActionGroup)steps[0]).OfType<CreateSequenceAction>(), _ => true);
			int accessGroups = steps.FindIndex(a => a is ImportAccessGroupsAction);
			int scheduler = steps.FindIndex(a => a is AddSchedulerDefaultSettingsAction);
			// accessGroups > 0 also fails when the action is not found (-1) and rules out the
			// first slot.
			Assert.True(accessGroups > 0 && scheduler > accessGroups);

			Assert.Equal(new[] { "Maintenance.Optimization [0]", "Maintenance.Optimization [0]", "Maintenance.Optimization [0]", "Maintenance.Optimization [13]" }, OptimizationScripts(group));
		}

		[Fact]
		public void SqlServerDatabaseGetsOptimizationScripts13To20AndOracleNone()
		{
			Assert.Equal(new[] { "Maintenance.Optimization [0]", "Maintenance.Optimization [0]", "Maintenance.Optimization [0]", "Maintenance.Optimization [13]",
				"Maintenance.Optimization [14]", "Maintenance.Optimization [17..18]", "Maintenance.Optimization [19..20]" },
				OptimizationScripts(Generate(DatabaseServerType.SqlServer)));

			Assert.Equal(new[] { "Maintenance.Optimization [0]", "Maintenance.Optimization [0]", "Maintenance.Optimization [0]" },
				OptimizationScripts(Generate(DatabaseServerType.Oracle)));
		}
	}
}
