/*
 * Converts access settings for design context reference objects. It first turns on access checking
 * for the design contexts parameter group. Then, for each context, it turns the "allow for all
 * users" flag and the linked excluded users into explicit access entries. Run creates the gateway
 * that both steps share, and the group update runs before the conversion. The action reports
 * itself as not visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	internal class ConvertDesignContextAccessesAction : SetupAction
	{
		private ParameterGroupsGateway _groupsGateway;

		protected override void Run(DatabaseSession session)
		{
			_groupsGateway = new ParameterGroupsGateway(session.Database, DefaultSession);

			UpdateDesignContextsReferenceAccessMode();
			ConvertDesignContextsAccesses(session);
		}

		private void UpdateDesignContextsReferenceAccessMode()
		{
			ParameterGroup contextsGroup = _groupsGateway.GetParameterGroup(SystemParameterGroups.DesignContexts, true);

			if (contextsGroup == null)
				return;

			// The reference is switched inactive while the group is saved and switched active
			// again afterwards. The group is re-read after deactivation so the saved object is
			// current, and it throws if the group is gone.
			_groupsGateway.SetReferenceActivityStatus(contextsGroup.Key.Id, false);
			contextsGroup = _groupsGateway.GetParameterGroup(SystemParameterGroups.DesignContexts, true) ?? throw new InvalidOperationException(nameof(contextsGroup));

			contextsGroup.CheckAccess = 1;
			_groupsGateway.SaveParameterGroup(contextsGroup, 0, 0);
			_groupsGateway.SetReferenceActivityStatus(contextsGroup.Key.Id, true);
		}

		private static readonly Guid _allowForAllUsersParameterGuid = new Guid("deb63765-8065-4f3f-a934-d1761dadd5ee");
		private static readonly Guid _excludedUsersLinkGuid = new Guid("16affb24-6a9d-4534-8c2d-cf26ab2a3888");

		private void ConvertDesignContextsAccesses(DatabaseSession session)
		{
			var referenceAccessGateway = new AccessGateway(_groupsGateway);

			// The cache must be ready before AccessGroups is read when the entries are built
			// below.
			if (!AccessCache.Instance.IsValid)
				AccessCache.Instance.Initialize(session.Database);

			var contextsGroup = _groupsGateway.GetParameterGroup(SystemParameterGroups.DesignContexts, true);

			if (contextsGroup == null)
				return;

			var allowForAllUsersParameter = contextsGroup.Parameters.Find(_allowForAllUsersParameterGuid);

			if (allowForAllUsersParameter == null)
				return;

			var contextsGateway = new ReferenceGateway(_groupsGateway, contextsGroup);
			// Loads only the excluded-users link group and the flag parameter for each context.
			var loadSettings = new DataLoadSettings(_groupsGateway.GetParameterGroupTree(SystemParameterGroups.DesignContexts, LoadChildParameterGroupsMode.All).Where(g => g.Key.Guid == _excludedUsersLinkGuid));
			loadSettings.LoadParameters.Parameters.Add(allowForAllUsersParameter.Key.Id);


			foreach (ReferenceDataObject context in contextsGateway.GetReferenceData(loadSettings))
			{
				if (context.Key.Guid == DesignContextsGateway.DefaultContextGuid)
					continue;

				// A missing or non-boolean flag counts as false, and a missing link gives an empty
				// user list.
				bool allowForAllUsers = context.Parameters.Find(p => p.ParameterId == allowForAllUsersParameter.Key.Id)?.Value as bool? ?? false;
				List<int> excludedUsers = context.Links?.FirstOrDefault()?.Objects ?? new List<int>();

				// Contexts open to everyone with no exclusions keep their current access.
				if (allowForAllUsers && excludedUsers.IsEmpty())
					continue;

				// If the flag is set, user 0 gets Edit and the listed users get ReadOnly.
				// Otherwise user 0 gets View and the listed users get Edit. For example, with the
				// flag false and users [5, 7], the entries are View for 0 and Edit for 5 and 7.
				var ownerGroup = allowForAllUsers ? SystemAccessGroups.ReferenceObject.Edit : SystemAccessGroups.ReferenceObject.View;
				var usersGroup = allowForAllUsers ? SystemAccessGroups.ReferenceObject.ReadOnly : SystemAccessGroups.ReferenceObject.Edit;

				var objects = new List<AccessObject> { new AccessObject { GroupId = AccessCache.Instance.AccessGroups[ownerGroup], UserId = 0 } };
				foreach (var userId in excludedUsers)
					objects.Add(new AccessObject { GroupId = AccessCache.Instance.AccessGroups[usersGroup], UserId = userId });

				referenceAccessGateway.SetAccess(contextsGroup.Key.Id, context.Key.Id, 0, objects.ToArray(), new AccessGroup[0], false, true);
			}
		}

		public override bool Visible
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Localized text shown for this action.
		/// </summary>
		public override String ActionComment
		{
			get
			{
				return Strings.Texts.ConvertDesignContextAccessesAction;
			}
		}
	}
}
