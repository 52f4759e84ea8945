/*
 * Abstract description of what a connected server supports, exposed through Database.Details. A
 * null version becomes new Version(), that is 0.0. Flags declared virtual default to false when a
 * provider does not override them, while each abstract member must be supplied by the provider.
 */
using System;

namespace SelroLia.DOCs.SqlMapper.Databases
{
	public abstract class DatabaseDetails
	{
		protected DatabaseDetails(Version version)
		{
			Version = version ?? new Version();
		}

		public Version Version { get; }

		public abstract string SchemaName { get; }
		public virtual bool SupportRowNumber => false;
		public abstract int MaxInListItems { get; }
		public virtual bool SupportBulkInsert => false;
		public abstract bool SupportMultiChanging { get; }
		public abstract int MaxRowsPerChanging { get; }
		public abstract bool LikeEscaping { get; }
		public abstract bool TableEndsEmptyRows { get; }
		public virtual bool SupportViews => false;
		public virtual bool SupportIndexes => false;
		public abstract bool SupportComments { get; }
		public abstract bool SupportOffset { get; }
	}
}
