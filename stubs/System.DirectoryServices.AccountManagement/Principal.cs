// Stand-in for the Windows account directory (System.DirectoryServices.AccountManagement): users
// and groups of this machine's account files. Their security identifiers follow the Unix mapping
// used by Samba: S-1-22-1-<uid> for a user, S-1-22-2-<gid> for a group.
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;

namespace System.DirectoryServices.AccountManagement
{
	public abstract class Principal : IDisposable
	{
		internal Principal(PrincipalContext context, string name, SecurityIdentifier sid)
		{
			Context = context;
			SamAccountName = name;
			Sid = sid;
		}

		public PrincipalContext Context { get; }

		public string SamAccountName { get; }

		public SecurityIdentifier Sid { get; }

		/// <summary>The account files hold no description.</summary>
		public string Description => null;

		/// <summary>The account files hold no display name.</summary>
		public string DisplayName => null;

		/// <summary>Accounts of a machine store have no user principal name.</summary>
		public string UserPrincipalName => null;

		/// <summary>The groups the principal belongs to directly.</summary>
		public PrincipalSearchResult<Principal> GetGroups() => new PrincipalSearchResult<Principal>(GetMemberships());

		internal virtual IEnumerable<Principal> GetMemberships() => Enumerable.Empty<Principal>();

		public void Dispose()
		{
		}
	}

	public class UserPrincipal : Principal
	{
		private readonly string _primaryGroupId;

		private UserPrincipal(PrincipalContext context, string name, string uid, string primaryGroupId)
			: base(context, name, new SecurityIdentifier("S-1-22-1-" + uid))
		{
			_primaryGroupId = primaryGroupId;
		}

		/// <summary>
		/// The user named <paramref name="identityValue"/> ("name" or "machine\name"), or null
		/// when the store has no such user.
		/// </summary>
		public static UserPrincipal FindByIdentity(PrincipalContext context, string identityValue)
		{
			if (identityValue == null)
			{
				throw new ArgumentNullException(nameof(identityValue));
			}

			var separator = identityValue.IndexOf('\\');
			if (separator >= 0)
			{
				if (!PrincipalContext.IsThisMachine(identityValue.Substring(0, separator)))
				{
					return null;
				}
				identityValue = identityValue.Substring(separator + 1);
			}

			return FindByIdentity(context, IdentityType.SamAccountName, identityValue);
		}

		public static UserPrincipal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue)
		{
			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}
			if (identityValue == null)
			{
				throw new ArgumentNullException(nameof(identityValue));
			}

			// passwd: name:password:uid:gid:gecos:home:shell
			var entry = PrincipalContext.ReadEntries(PrincipalContext.PasswdPath)
				.FirstOrDefault(e => e.Length > 3 && e[0] == identityValue);

			return entry == null ? null : new UserPrincipal(context, entry[0], entry[2], entry[3]);
		}

		/// <summary>Account files have no nested groups: the same groups as <see cref="Principal.GetGroups"/>.</summary>
		public PrincipalSearchResult<Principal> GetAuthorizationGroups() => GetGroups();

		/// <summary>The primary group, then every group that lists the user as a member.</summary>
		internal override IEnumerable<Principal> GetMemberships()
		{
			// group: name:password:gid:member,member...
			foreach (var entry in PrincipalContext.ReadEntries(PrincipalContext.GroupPath))
			{
				if (entry.Length < 3)
				{
					continue;
				}

				var members = entry.Length > 3 ? entry[3].Split(',') : new string[0];
				if (entry[2] == _primaryGroupId || members.Contains(SamAccountName))
				{
					yield return new GroupPrincipal(Context, entry[0], entry[2]);
				}
			}
		}
	}

	public class GroupPrincipal : Principal
	{
		internal GroupPrincipal(PrincipalContext context, string name, string gid)
			: base(context, name, new SecurityIdentifier("S-1-22-2-" + gid))
		{
		}

		/// <summary>Groups of a machine store are local security groups.</summary>
		public bool? IsSecurityGroup => true;

		public GroupScope? GroupScope => global::System.DirectoryServices.AccountManagement.GroupScope.Local;
	}
}
