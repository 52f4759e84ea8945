/*
 * Works out, for the connection's current user, whose assignments they may see. These are the
 * members of groups the user manages and the owners of enabled assignment credentials delegated to
 * the user at the current moment. Both lists are computed on first access and cached per
 * AssignmentReference until Clear resets them. The static subordinate query is also called
 * directly by the macro context when no reference is at hand.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.References.Credentials;
using System.Collections.ObjectModel;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Assignments
{
	/// <summary>
	/// Класс для передачи списка подчинённых пользователю-ответственному по назначению.
	/// </summary>
	public sealed class AssignmentUsersAssistance
	{
		private readonly AssignmentReference _reference;

		/// <summary>
		/// Список пользователей Id которых требуется зняться по назначениям - работает по кешу, может быть сбрашен в случае принудительной перезагрузки. 
		/// </summary>
		private ReadOnlyCollection<Int32> _subordinateIds;

		/// <summary>
		/// Список пользователей Id кторых требуется взять по привязке права. Работает по кешу ( до момента сброса кеша)
		/// </summary>
		private ReadOnlyCollection<Int32> _usersIdsByCredentials;

		internal AssignmentUsersAssistance(AssignmentReference reference)
		{
			_reference = reference ?? throw new ArgumentNullException(nameof(reference));
		}

		/// <summary>
		/// Caches the first result, so changes in group membership are not seen until Clear is
		/// called.
		/// </summary>
		public ReadOnlyCollection<int> SubordinateIds
		{
			get
			{
				return _subordinateIds ?? ( _subordinateIds = GetSubordinateIds( _reference.Connection ).AsReadOnly() );
			}
		}

		public ReadOnlyCollection<int> UserIdsWhoseRightsInheritedByCredentials
		{
			get
			{
				return _usersIdsByCredentials ?? ( _usersIdsByCredentials = GetUsersIdsByCredentials( _reference.Connection ).AsReadOnly() );
			}
		}

		#region .Static methods.

		internal static List<Int32> GetSubordinateIds(ServerConnection connection)
		{
			// Works in two steps: find the groups whose manager link points at the user, then
			// gather their direct User children.
			var allSubordinates = GetSubordinates(GetSubordinateGroups(connection.ClientView.GetUser()));

			return allSubordinates.Select(u => u.Id).ToList();
		}

		private static List<User> GetSubordinates(List<UserReferenceObject> groups)
		{
			var subordinates = new List<User>();

			// Only direct children of type User are taken, and nested groups are not descended.
			// Example: managing group A with users 5 and 7 and group B with user 9 gives ids 5, 7
			// and 9.
			var groupsWithChildren = groups.Where(g => g.HasChildren);

			foreach (var referenceObject in groupsWithChildren)
			{
				subordinates.AddRange(referenceObject.Children.OfType<User>());
			}

			return subordinates.Distinct().ToList();
		}

		private static List<UserReferenceObject> GetSubordinateGroups(UserReferenceObject userObject)
		{
			var userReference = userObject.Reference;

			using (var filter = new Filter(userReference.ParameterGroup))
			{
				// The term applies to the object reached through the GroupManager one-to-one link,
				// so it matches groups whose manager has the user's id.
				filter.Terms.AddTerm(userReference.ParameterGroup[SystemParameterType.ObjectId], ComparisonOperator.Equal, userObject.SystemFields.Id, GetManagerLink(userReference));

				return userReference.Find(filter).OfType<UserReferenceObject>().ToList();
			}
		}

		private static ParameterGroup GetManagerLink(UserReference userReference)
		{
			return userReference.ParameterGroup.OneToOneLinks.Find(UsersGroup.RelationKeys.GroupManager);
		}

		#endregion

		/// <summary>
		/// Очищает кэшированые данные.
		/// </summary>
		public void Clear()
		{
			_subordinateIds = null;
			_usersIdsByCredentials = null;
		}

		#region .Private static methods.

		private static List<Int32> GetUsersIdsByCredentials(ServerConnection connection)
		{
			var currentUser = connection.ClientView.GetUser();
			var credentialsRef = connection.References.Credentials;

			using(var filter = new Filter(credentialsRef.ParameterGroup))
			{
				// The server filter narrows the set to enabled credentials that target assignments
				// and list the user as a tenant; the dates are then checked in memory.
				filter.Terms.AddTerm( $"[{CredentialsReferenceObject.RelationKeys.CredentialTargets}].[{credentialsRef.ParameterGroup[SystemParameterType.Class].Guid}]", ComparisonOperator.Equal, CredentialsTargetTypes.Keys.Assignments );
				filter.Terms.AddTerm( $"[{CredentialsReferenceObject.RelationKeys.CredentialTenants}].[{CredentialsTenantListObject.RelationKeys.TenantUser}]", ComparisonOperator.Equal, currentUser );
				filter.Terms.AddTerm( CredentialsReferenceObject.FieldKeys.IsEnabled, ComparisonOperator.Equal, true );

				var currentDate = DateTime.Now;
				// A tenant row counts only if it names the current user, started strictly before
				// now, and has no end or ends after now, all in local time. Example: a row that
				// started an hour ago with no end passes, while one that ended a minute ago does
				// not. Owner ids are deduplicated.
				var users = credentialsRef.Find(filter).OfType<CredentialsReferenceObject>().
					Where(x=> x.CredentialTenants.AsList.Any(tenantListObject => tenantListObject.TenantUser?.Id == currentUser.Id 
						&& (DateTime)tenantListObject.StartDate < currentDate && (tenantListObject.EndDate.IsNull || (DateTime)tenantListObject.EndDate > currentDate))).
						SelectMany(x => x.CredentialOwnerUsers.AsList).Select(x => x.Id).Distinct();

				return users.ToList();
			}
		}

		#endregion
	}
}
