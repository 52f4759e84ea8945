/*
 * Grants command 63 to access groups whose system type is any SystemObjectType except
 * ApplicationSetup and TaskScheduler. The groups are read in a separate session and their existing
 * commands are loaded. Each group is then saved through AccessGateway with the command added.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Constants;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public sealed class AddInstanceObjectChangeAccessGroupAction : SetupAction
	{
		protected override void Run(DatabaseSession session)
		{
			List<AccessGroup> groups = new List<AccessGroup>();
			var objectTypes = AdvancedEnumsExtensions.EnumHelper<SystemObjectType>.
				AllValues.Where(val => val != SystemObjectType.ApplicationSetup
									&& val != SystemObjectType.TaskScheduler).Select(val => (int)val);
			SelectQueryBuilder selectQueryBuilder = AccessGateway.
				BuildGetGroupsQuery(Database, 2, -1, -1).
				WithOneOfTerm(AccessGroups.SystemType, objectTypes);

			// Reading completes and this session is disposed before any SaveGroup call.
			using (Database.CreateSession(
				isolationLevel: System.Data.IsolationLevel.Unspecified))
			{
				using (var reader = selectQueryBuilder.ExecuteReader())
				{
					while (reader.Read())
					{
						groups.Add(AccessGateway.CreateAccessGroup(reader));
					}
				}
			}

			// Existing commands are loaded first, so SaveGroup receives them together with the
			// added 63.
			AccessGateway.ReadAccessGroupCommands(Database, groups);

			AccessGateway accessGateway = new AccessGateway(Database, DefaultSession);
			foreach (AccessGroup group in groups)
			{
				group.AllowedCommands.Add(63);
				accessGateway.SaveGroup(group, true);
			}
		}

		public override string ActionComment => Texts.AddInstanceObjectChangeAccessGroupAction;
	}
}
