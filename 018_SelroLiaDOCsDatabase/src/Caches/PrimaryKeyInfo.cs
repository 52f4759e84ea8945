/*
 * Describes one primary-key column and whether it is an identity column; the subclass overrides
 * IsIdentity to true, and equality and hashing both take the column and the flag into account.
 */
using System;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Database.Caches
{
	public class PrimaryKeyInfo
	{
		public string Column { get; set; }

		public virtual bool IsIdentity => false;

		public PrimaryKeyInfo(string column)
		{
			Column = column;
		}

		public override int GetHashCode()
		{
			return (Column.GetHashCode() << 4) ^ IsIdentity.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			var primaryKeyInfo = obj as PrimaryKeyInfo;
			// Two entries match only when their identity flags agree and their column names are
			// equal ignoring case.
			return primaryKeyInfo != null && 
				IsIdentity == primaryKeyInfo.IsIdentity &&
				string.Compare(Column, primaryKeyInfo.Column, StringComparison.OrdinalIgnoreCase) == 0;
		}

		public override string ToString()
		{
			return "[" + BoolHelper.AsCheckable(IsIdentity) + "] " + Column;
		}
	}

	public class IdentityPrimaryKeyInfo : PrimaryKeyInfo
	{
		public override bool IsIdentity => true;

		public IdentityPrimaryKeyInfo(string field) : base(field) { }
	}
}
