/*
 * A workflow role entry in the users reference whose deletion is refused and which reports no
 * member users or groups. OnDeleting always throws, so any delete that goes through this hook
 * fails. Each membership query returns a new empty list.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Users
{
	[Subject("{AF38B403-0AE0-4D0A-9234-90F304ADE53E}")]
	public class WorkflowRole : UserReferenceObject
	{
		/// <summary>
		/// A fixed, shared guid exposed for other code to compare against.
		/// </summary>
		public static readonly Guid Author = new Guid("68781b9e-5325-4e34-a239-6c6488ac9905");

		internal WorkflowRole(UserReference reference)
			: base(reference)
		{
		}

		/// <summary>
		/// Always throws NotSupportedException; the message is formatted with this object's string
		/// form, so the error names the role.
		/// </summary>
		protected override bool OnDeleting()
		{
            throw new NotSupportedException(String.Format(Strings.Messages.DeleteRoleDeniedError, this));
		}

		/// <summary>
		/// Returns a new empty list on every call, whatever reloadChildren is, so a caller that
		/// adds to it changes no shared state.
		/// </summary>
		public override List<User> GetAllInternalUsers(bool reloadChildren)
		{
			return new List<User>();
		}

		/// <summary>
		/// Like GetAllInternalUsers, returns a new empty list on every call, so a role reports no
		/// members.
		/// </summary>
		public override List<UserReferenceObject> GetAllInternalUsersAndGroups(bool reloadChildren)
		{
			return new List<UserReferenceObject>();
		}
	}
}
