/*
 * Finds reference parameter groups that grant access through an author access group
 * (AuthorAccessGroupId > 0) but don't yet have SupportsOwner, and turns SupportsOwner on for each
 * one. Each save sits between two SetReferenceActivityStatus calls, the first passing false and
 * the second true. Access rights are then refreshed for exactly those groups.
 */
using System.Linq;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Действие для установки признака "Поддерживает владельца" у ссылок с предоставлением доступа по владельцу.
	/// </summary>
	class SetOwnerSupportInReferencesWithAuthorAccessAction : SetupAction
	{
		/// <inheritdoc />
		public SetOwnerSupportInReferencesWithAuthorAccessAction()
		{
			ActionGuid = new System.Guid("7329B12F-EE6B-4323-BE1A-E4153A23E805");
		}

		/// <inheritdoc />
		protected override void Run(DatabaseSession session)
		{
			var gateway = new ParameterGroupsGateway(session.Database, DefaultSession);
			var groups = gateway
				.GetParameterGroups(ParameterGroupType.Reference)
				.Where(x => x.AuthorAccessGroupId > 0 && !x.SupportsOwner)
				.ToList();

			foreach (var group in groups)
			{
				gateway.SetReferenceActivityStatus(group, null, false, true);
				// The group is re-read by Key.Id after the status call, so the copy that is saved
				// is the one read after that call and not the instance from the filtered list.
				var newGroup = gateway.GetParameterGroup(group.Key.Id);

				newGroup.SupportsOwner = true;
				gateway.SaveParameterGroup(newGroup);

				gateway.SetReferenceActivityStatus(newGroup, null, true, false);
			}

			if (groups.Count > 0)
				gateway.RefreshAccessRights(groups.Select(x => x.Key.Id));
		}

		/// <inheritdoc />
		public override string ActionComment => Strings.Texts.SetOwnerSupportInReferencesWithAuthorAccessActionDescription;
	}
}
