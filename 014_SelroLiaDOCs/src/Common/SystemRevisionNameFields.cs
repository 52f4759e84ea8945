/*
 * Exposes RevisionNamesLength and the three SystemFields members that hold revision names.
 */
using System.Collections.ObjectModel;


namespace SelroLia.DOCs.Common
{
	public static class SystemRevisionNameFields
	{
		public const int RevisionNamesLength = 400;

		private static readonly ReadOnlyCollection<SystemFields> _revisionNameFields =
			new ReadOnlyCollection<SystemFields>(new[]
			{
				SystemFields.s_RevisionName,
				SystemFields.s_LastRevisionName,
				SystemFields.s_SourceRevisionName
			});

		/// <summary>
		/// Always returns the same read-only wrapper, whose array nothing else holds, so the list
		/// never changes.
		/// </summary>
		public static ReadOnlyCollection<SystemFields> GetFields()
		{
			return _revisionNameFields;
		}
	}
}
