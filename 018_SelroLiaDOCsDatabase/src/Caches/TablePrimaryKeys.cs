/*
 * Holds the primary-key columns of one table as a set of PrimaryKeyInfo entries and tracks whether
 * the set has been loaded. Lookups by column name ignore case, and two instances are equal when
 * their comma-joined text matches ignoring case.
 */
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Database.Caches
{
	public class TablePrimaryKeys
	{
		public HashSet<PrimaryKeyInfo> Columns { get; set; } = new HashSet<PrimaryKeyInfo>(1);

		public TablePrimaryKeys() { }

		public TablePrimaryKeys(string column, int isIdentity)
		{
			Add(column, isIdentity);
		}

		/// <summary>
		/// Add sets this to true and Clear resets it; SetInitialized can also mark an instance as
		/// loaded when it has no columns.
		/// </summary>
		public bool IsInitialized { get; private set; }

		public void Add(string column, int isIdentity)
		{
			// Adding an entry equal to an existing one leaves the set unchanged, but the instance
			// is still marked initialized.
			Columns.Add(PrimaryKeyInfoFactory.Build(column, isIdentity));
			SetInitialized();
		}

		public void Clear() 
		{
			Columns.Clear();
			SetInitialized(false);
		}

		/// <summary>
		/// Joins the text of each entry in the set's enumeration order, for example two entries
		/// give "entry1,entry2".
		/// </summary>
		public override string ToString() => string.Join(",", Columns);

		public override bool Equals(object obj)
		{
			var other = obj as TablePrimaryKeys;
			return other != null && string.Compare(ToString(), other.ToString(), System.StringComparison.OrdinalIgnoreCase) == 0;
		}

		public override int GetHashCode() => ToString().GetHashCode();

		public PrimaryKeyInfo Find(string column) =>
			Columns.FirstOrDefault(pk => string.Compare(pk.Column, column, System.StringComparison.OrdinalIgnoreCase) == 0);

		/// <summary>
		/// Returns true only when a matching entry is an identity column; an unknown column gives
		/// false.
		/// </summary>
		public bool IsIdentity(string column) =>
			Columns.FirstOrDefault(pk => pk.IsIdentity && string.Compare(pk.Column, column, System.StringComparison.OrdinalIgnoreCase) == 0) != null;

		public bool IsPrimaryKey(string column) =>
			Columns.FirstOrDefault(pk => string.Compare(pk.Column, column, System.StringComparison.OrdinalIgnoreCase) == 0) != null;

		public void SetInitialized(bool isInitialized = true) => IsInitialized = isInitialized;
	}
}
