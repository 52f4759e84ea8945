using System;
using System.Text;
using SelroLia.DOCs.Database.Interfaces;

namespace SelroLia.DOCs.Database.Select.Fields
{
	/// <summary>
	/// Base class for Condition like WHEN or ELSE in DB-Expression. 
	/// </summary>
	public abstract class FieldCondition
	{
		/// <summary>
		/// Gets the <see cref="CaseFieldBase"/> - owner of this <see cref="FieldCondition"/>.
		/// </summary>
		/// <value>
		/// The <see cref="CaseFieldBase"/> - owner of this <see cref="FieldCondition"/>.
		/// </value>
		public CaseFieldBase Owner { get; }

		/// <summary>
		/// Gets the <see cref="object"/> - result value if <see cref="FieldCondition"/> returns true.
		/// </summary>
		/// <value>
		/// The <see cref="object"/> - result value if <see cref="FieldCondition"/> returns true.
		/// </value>
		public object ResultValue { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="FieldCondition"/> class.
		/// </summary>
		/// <param name="owner">The owner - <see cref="CaseFieldBase"/>.</param>
		/// <param name="resultValue">The result value, if condition case is true.</param>
		/// <param name="escapeResultValue">if set to <c>true</c> the <paramref name="resultValue"/> will be escaped.</param>
		/// <exception cref="ArgumentNullException">owner</exception>
		public FieldCondition(CaseFieldBase owner, object resultValue, bool escapeResultValue = true)
		{
			// The owner is set before SetResultValue, because escaping goes through
			// Owner.Database.
			Owner = owner ?? throw new ArgumentNullException(nameof(owner));
			SetResultValue(resultValue, escapeResultValue);
		}

		/// <summary>
		/// With escaping on, the stored value is whatever Database.Escape returns, not the raw
		/// value. With escaping off, the value is written into the SQL text as it is.
		/// </summary>
		public void SetResultValue(object resultValue, bool escapeResultValue = true)
		{
			ResultValue = escapeResultValue ? Owner.Database.Escape(resultValue) : resultValue;
		}

		public abstract void GetText(DatabaseGateway database, StringBuilder builder);

		/// <summary>
		/// Shared guard for the GetText overrides. Throws on a null database or builder.
		/// </summary>
		protected void CheckArguments(DatabaseGateway database, StringBuilder builder)
		{
			if (database == null) throw new ArgumentNullException(nameof(database));
			if (builder == null) throw new ArgumentNullException(nameof(builder));
		}
	}
}
