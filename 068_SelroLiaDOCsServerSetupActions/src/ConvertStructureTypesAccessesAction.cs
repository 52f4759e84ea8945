/*
 * Moves access to structure types onto per-record access entries. Run creates the shared
 * _groupsGateway first, because both steps use it, and then calls them in order. The first step
 * turns access checking on for the structure types reference. The second step reads each
 * structure's allow-for-all-users flag and its excluded-users link, and turns them into explicit
 * access groups. Either step returns early if the structure types group is missing; the second
 * also returns if the flag parameter is missing.
 */
using System;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	internal class ConvertStructureTypesAccessesAction : SetupAction
	{
		public ConvertStructureTypesAccessesAction()
		{
		}
		
		private static readonly Guid _allowForAllUsersParameterGuid = new Guid("727e9bd1-6ae0-47d5-af5f-9cff248cd6ed");

		private static readonly Guid _excludedUsersLinkGuid = new Guid("04255fa2-3eef-490f-8139-67cffd402095");

		/// <summary>
		/// Set in Run and used by both steps; it is null before Run executes.
		/// </summary>
		private ParameterGroupsGateway _groupsGateway;

		public override bool Visible => false;

		public override string ActionComment => Strings.Texts.ConvertStructureTypesAccessesAction;

		protected override void Run(DatabaseSession session)
		{
			_groupsGateway = new ParameterGroupsGateway(session.Database, DefaultSession);

			UpdateStructureTypesReferenceAccessMode();
			ConvertStructureTypesAccesses(session);
		}

		private void UpdateStructureTypesReferenceAccessMode()
		{
			var structuresGroup = _groupsGateway.GetParameterGroup(SystemParameterGroups.StructureTypes, true);
			if (structuresGroup is null)
			{
				return;
			}

			// The reference is deactivated while CheckAccess is changed and saved, and reactivated
			// afterwards. The group is read again after deactivation, and it must still exist at
			// that point.
			_groupsGateway.SetReferenceActivityStatus(structuresGroup.Key.Id, false);
			structuresGroup = _groupsGateway.GetParameterGroup(SystemParameterGroups.StructureTypes, true) ?? throw new InvalidOperationException(nameof(structuresGroup));

			structuresGroup.CheckAccess = 1;
			_groupsGateway.SaveParameterGroup(structuresGroup, 0, 0);

			_groupsGateway.SetReferenceActivityStatus(structuresGroup.Key.Id, true);
		}

		private void ConvertStructureTypesAccesses(DatabaseSession session)
		{
			var accessGateway = new AccessGateway(_groupsGateway);
			// The AccessGroups lookups below read from this cache, so it is initialized here when
			// it is not valid.
			if (!AccessCache.Instance.IsValid)
			{
				AccessCache.Instance.Initialize(session.Database);
			}

			var structuresGroup = _groupsGateway.GetParameterGroup(SystemParameterGroups.StructureTypes, true);
			if (structuresGroup is null)
			{
				return;
			}

			var allowForAllUsersParameter = structuresGroup.Parameters.Find(_allowForAllUsersParameterGuid);
			if (allowForAllUsersParameter is null)
			{
				return;
			}

			var referenceGateway = new ReferenceGateway(_groupsGateway, structuresGroup);

			// Only the child group whose GUID matches the excluded-users link is passed in, and
			// only the flag parameter is added, so each record carries just the data used below.
			var loadSettings = new DataLoadSettings(_groupsGateway.GetParameterGroupTree(SystemParameterGroups.StructureTypes, LoadChildParameterGroupsMode.All, true).Where(g => g.Key.Guid == _excludedUsersLinkGuid));
			loadSettings.LoadParameters.Parameters.Add(allowForAllUsersParameter.Key.Id);

			var allStructures = referenceGateway.GetReferenceData(loadSettings);
			foreach (var structure in allStructures)
			{
				// A structure without a boolean value for the flag is treated as having the flag off.
				var allowForAllUsers = structure.Parameters.Find(param => param.ParameterId == allowForAllUsersParameter.Key.Id)?.Value as bool? ?? false;
				// The first link's objects are taken as the excluded users; a record with no links
				// gives an empty list.
				var excludedUsers = structure.Links?.FirstOrDefault()?.Objects ?? new();
				
				// A record that allows all users and excludes nobody gets no explicit entries and
				// is left as it is.
				if (allowForAllUsers && excludedUsers.IsEmpty())
				{
					continue;
				}

				// With the flag on, the UserId 0 entry gets Edit and each excluded user gets
				// ReadOnly. With the flag off, the UserId 0 entry gets View and each listed user
				// gets Edit. For example, flag off with users 7 and 9 gives three entries: 0→View,
				// 7→Edit, 9→Edit.
				var editGroupGuid = allowForAllUsers ? SystemAccessGroups.ReferenceObject.Edit : SystemAccessGroups.ReferenceObject.View;
				var readOnlyGroupGuid = allowForAllUsers ? SystemAccessGroups.ReferenceObject.ReadOnly : SystemAccessGroups.ReferenceObject.Edit;

				var accessesToUsers = new[]
				{
					new AccessObject
					{
						GroupId = AccessCache.Instance.AccessGroups[editGroupGuid],
						UserId = 0
					}
				}
				.ToList();

				foreach (var user in excludedUsers)
				{
					accessesToUsers.Add(new AccessObject
					{
						GroupId = AccessCache.Instance.AccessGroups[readOnlyGroupGuid],
						UserId = user
					});
				}

				// One SetAccess call per record replaces that record's accesses with the list
				// built above; no access groups are passed.
				accessGateway.SetAccess(structuresGroup.Key.Id, structure.Key.Id, 0, accessesToUsers.ToArray(), Array.Empty<AccessGroup>(), false, true);
			}
		}
	}
}
