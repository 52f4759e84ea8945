/*
 * Builds the ON condition of a join through chained calls. Each WithTerm overload turns an
 * owner-side and a join-side field, given as strings or enum values, into database names through
 * the join's Database.Naming. It qualifies those names with an alias, wraps them with the operator
 * in a RawOperatorTerm, adds the term to join.On and returns the same join. When the caller passes
 * an alias, GetNameWithAlias does the qualifying. Otherwise the owner side uses the alias of a
 * TableDMLQuery owner, and the join side uses the select-values table name or else the join's own
 * alias. The hint methods edit the join's Hints flags.
 */
using System;
using SelroLia.DOCs.SqlMapper.Namings;
using SelroLia.DOCs.SqlMapper.Queries;
namespace SelroLia.DOCs.SqlMapper.Databases
{
	public static class JoinFluentApi
	{
		/// <summary>
		/// The two sides are qualified independently, and a side for which no alias is found keeps
		/// its bare converted name.
		/// </summary>
		public static Join WithTerm(this Join join, string ownerField, Oper oper, string joinField)
		{
			ownerField = join.Database.Naming.GetName(ownerField);
			joinField = join.Database.Naming.GetName(joinField);

			// Only a TableDMLQuery owner with a non-null Alias qualifies the owner field; any
			// other owner leaves it unqualified.
			if (join.Owner is TableDMLQuery tableDml && tableDml.Alias != null)
				ownerField = tableDml.Alias.GetRawNameWithAlias(ownerField);
			// SelectValues wins over join.Alias, so when both are set the join field gets the
			// select-values table name and Alias is not used.
			if (join.SelectValues != null)
				joinField = join.SelectValues.TableName.GetRawNameWithAlias(joinField);
			else if (join.Alias != null)
				joinField = join.Alias.GetRawNameWithAlias(joinField);

			// Each call adds one term through On.AddTerm, so chained WithTerm calls build up
			// several conditions on the same join.
			join.On.AddTerm(new RawOperatorTerm(join, ownerField, oper, joinField));
			return join;
		}

		/// <summary>
		/// Works like the string overload, but names come from enum values; the two enum types may
		/// differ.
		/// </summary>
		public static Join WithTerm<TEnum1, TEnum2>(this Join join, TEnum1 ownerField, Oper oper, TEnum2 joinField)
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			string name1 = join.Database.Naming.GetName(ownerField);
			string name2 = join.Database.Naming.GetName(joinField);

			if (join.Owner is TableDMLQuery tableDml && tableDml.Alias != null)
				name1 = tableDml.Alias.GetRawNameWithAlias(name1);
			if (join.SelectValues != null)
				name2 = join.SelectValues.TableName.GetRawNameWithAlias(name2);
			else if (join.Alias != null)
				name2 = join.Alias.GetRawNameWithAlias(name2);

			join.On.AddTerm(new RawOperatorTerm(join, name1, oper, name2));
			return join;
		}

		/// <summary>
		/// Both aliases are explicit, so Owner, SelectValues and join.Alias are not consulted.
		/// </summary>
		public static Join WithTerm(this Join join, string ownerAlias, string ownerField, Oper oper, string joinAlias, string joinField)
		{
			ownerField = join.Database.Naming.GetNameWithAlias(ownerAlias, ownerField);
			joinField = join.Database.Naming.GetNameWithAlias(joinAlias, joinField);
			
			join.On.AddTerm(new RawOperatorTerm(join, ownerField, oper, joinField));
			return join;
		}

		public static Join WithTerm<TEnum1, TEnum2>(this Join join, string ownerAlias, TEnum1 ownerField, Oper oper, string joinAlias, TEnum2 joinField)
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			string name1 = join.Database.Naming.GetNameWithAlias(ownerAlias, ownerField);
			string name2 = join.Database.Naming.GetNameWithAlias(joinAlias, joinField);
			
			join.On.AddTerm(new RawOperatorTerm(join, name1, oper, name2));
			return join;
		}

		/// <summary>
		/// The owner alias is explicit, while the join side is resolved as in the first overload.
		/// </summary>
		public static Join WithTerm(this Join join, string ownerAlias, string ownerField, Oper oper, string joinField)
		{
			ownerField = join.Database.Naming.GetNameWithAlias(ownerAlias, ownerField);
			joinField = join.Database.Naming.GetName(joinField);

			if (join.SelectValues != null)
				joinField = join.SelectValues.TableName.GetRawNameWithAlias(joinField);
			else if (join.Alias != null)
				joinField = join.Alias.GetRawNameWithAlias(joinField);

			join.On.AddTerm(new RawOperatorTerm(join, ownerField, oper, joinField));
			return join;
		}

		public static Join WithTerm<TEnum1, TEnum2>(this Join join, string ownerAlias, TEnum1 ownerField, Oper oper, TEnum2 joinField)
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			string name1 = join.Database.Naming.GetNameWithAlias(ownerAlias, ownerField);
			string name2 = join.Database.Naming.GetName(joinField);

			if (join.SelectValues != null)
				name2 = join.SelectValues.TableName.GetRawNameWithAlias(name2);
			else if (join.Alias != null)
				name2 = join.Alias.GetRawNameWithAlias(name2);

			join.On.AddTerm(new RawOperatorTerm(join, name1, oper, name2));
			return join;
		}

		/// <summary>
		/// The owner side is resolved from a TableDMLQuery owner as in the first overload, while
		/// the join alias is explicit.
		/// </summary>
		public static Join WithTerm(this Join join, string ownerField, Oper oper, string joinAlias, string joinField)
		{
			ownerField = join.Database.Naming.GetName(ownerField);
			joinField = join.Database.Naming.GetNameWithAlias(joinAlias, joinField);

			if (join.Owner is TableDMLQuery tableDml && tableDml.Alias != null)
				ownerField = tableDml.Alias.GetRawNameWithAlias(ownerField);
			
			join.On.AddTerm(new RawOperatorTerm(join, ownerField, oper, joinField));
			return join;
		}

		public static Join WithTerm<TEnum1, TEnum2>(this Join join, TEnum1 ownerField, Oper oper, string joinAlias, TEnum2 joinField)
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			string name1 = join.Database.Naming.GetName(ownerField);
			string name2 = join.Database.Naming.GetNameWithAlias(joinAlias, joinField);

			if (join.Owner is TableDMLQuery tableDml && tableDml.Alias != null)
				name1 = tableDml.Alias.GetRawNameWithAlias(name1);
			
			join.On.AddTerm(new RawOperatorTerm(join, name1, oper, name2));
			return join;
		}

		public static Join AddHint(this Join join, Hints hint)
		{
			// Combines the flags with bitwise OR, so AddHint(A) then AddHint(B) leaves A|B, and
			// adding a hint already present changes nothing.
			join.Hints |= hint;
			return join;
		}

		public static Join RemoveHint(this Join join, Hints hint)
		{
			// ANDing with the complement clears only the bits of hint and keeps the rest, so
			// removing a hint that is not set is a no-op.
			join.Hints &= ~hint;
			return join;
		}

		public static Join ClearHints(this Join join)
		{
			// Drops every hint at once, whatever was set before.
			join.Hints = Hints.None;
			return join;
		}
	}
}
