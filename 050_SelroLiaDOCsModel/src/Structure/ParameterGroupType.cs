/*
 * Wraps the data-layer parameter group enum in a fixed set of shared instances, each pairing an
 * enum value with localized display text and an icon. Callers get an instance from an integer or
 * enum id through GetType, which returns the matching static instance. Equality and hashing go by
 * the enum value, while sorting goes by display name.
 */
namespace SelroLia.DOCs.Model.Structure
{
	using System;
	using SelroLia.DOCs.Resources.Strings;

	public class ParameterGroupType : IComparable<ParameterGroupType>
	{

		/// <summary>
		/// These icons load once, during static initialization. The Link icon is fetched on each
		/// read of Icon instead.
		/// </summary>
		private static readonly IconImage _tableIcon = IconImage.Get ("Table_small");
		private static readonly IconImage _tableMainIcon = IconImage.Get ("TableMain_small");
		private static readonly IconImage _tableOneToManyIcon = IconImage.Get ("Table_1_N_small");
		private static readonly IconImage _tableComplexHierarchy = IconImage.Get ("TableComplexHierarchy_small");

		public static readonly ParameterGroupType Reference = new ParameterGroupType (Data.ParameterGroupType.Reference, Texts.Reference);
		public static readonly ParameterGroupType TableOneToOne = new ParameterGroupType (Data.ParameterGroupType.Table, Texts.ParameterGroup);
		public static readonly ParameterGroupType TableOneToMany = new ParameterGroupType (Data.ParameterGroupType.TableOneToMany, Texts.ObjectsList);
		public static readonly ParameterGroupType Link = new ParameterGroupType (Data.ParameterGroupType.Link, Texts.Link);
		public static readonly ParameterGroupType HierarchyTable = new ParameterGroupType (Data.ParameterGroupType.HierarchyTable, Texts.HierarchyTable);
		public static readonly ParameterGroupType CommonTableOneToOne = new ParameterGroupType (Data.ParameterGroupType.CommonTableOneToOne, Texts.CommonParameterGroup);

		private ParameterGroupType (Data.ParameterGroupType type, string name)
		{
			TypeId = type;
			Name = name;
		}

		/// <summary>
		/// The integer is cast without any range check. A value that matches no case reaches the
		/// default branch, so the caller gets null.
		/// </summary>
		public static ParameterGroupType GetType (int id)
		{
			return GetType ((Data.ParameterGroupType) id);
		}

		internal static ParameterGroupType GetType (Data.ParameterGroupType id)
		{
			switch (id)
			{
				case Data.ParameterGroupType.Reference:
					return Reference;
				case Data.ParameterGroupType.CommonTableOneToOne:
					return CommonTableOneToOne;
				case Data.ParameterGroupType.Table:
					return TableOneToOne;
				case Data.ParameterGroupType.HierarchyTable:
					return HierarchyTable;
				case Data.ParameterGroupType.TableOneToMany:
					return TableOneToMany;
				case Data.ParameterGroupType.Link:
					return Link;
				default:
					return null;
			}
		}

		internal Data.ParameterGroupType TypeId { get; }

		public int Type => (int)TypeId;

		public string Name { get; }

		/// <summary>
		/// The overloaded == compares by TypeId, so any instance carrying the Link value counts,
		/// not only this exact object.
		/// </summary>
		public bool IsLink => this == Link;

		public bool IsReference => this == Reference;

		/// <summary>
		/// Among the six static instances, only Link gives false.
		/// </summary>
		public bool IsTable
		{
			get
			{
				switch (TypeId)
				{
					case Data.ParameterGroupType.Table:
					case Data.ParameterGroupType.Reference:
					case Data.ParameterGroupType.TableOneToMany:
					case Data.ParameterGroupType.HierarchyTable:
					case Data.ParameterGroupType.CommonTableOneToOne:
						return true;
					default:
						return false;
				}
			}
		}

		public IconImage Icon
		{
			get
			{
				switch (TypeId)
				{
					case Data.ParameterGroupType.Reference:
						return _tableMainIcon;
					case Data.ParameterGroupType.Table:
						return _tableIcon;
					case Data.ParameterGroupType.TableOneToMany:
						return _tableOneToManyIcon;
					case Data.ParameterGroupType.HierarchyTable:
						return _tableComplexHierarchy;
					case Data.ParameterGroupType.Link:
						return IconImage.Get ("DoubleLink_N_N");
					// CommonTableOneToOne has no case of its own and lands here, so it shares the
					// plain table icon with TableOneToOne.
					default:
						return _tableIcon;
				}
			}
		}

		public static bool operator == (ParameterGroupType obj1, ParameterGroupType obj2)
		{
			// The static object.Equals handles nulls first. Two nulls are equal, and a single null
			// is unequal. Only when both sides are non-null does it call the override below.
			return Equals (obj1, obj2);
		}

		public static bool operator != (ParameterGroupType obj1, ParameterGroupType obj2)
		{
			return !(obj1 == obj2);
		}

		public override bool Equals (object obj)
		{
			if (!(obj is ParameterGroupType otherType))
			{
				// For null or a non-ParameterGroupType argument, this reference comparison always
				// yields false.
				return base.Equals (obj);
			}

			return TypeId == otherType.TypeId;
		}

		public override int GetHashCode ()
		{
			// Using the numeric id keeps hashing consistent with Equals, which compares TypeId.
			return Type;
		}

		public override string ToString ()
		{
			return Name;
		}

		public int CompareTo (ParameterGroupType other)
		{
			if (other == null)
			{
				throw new ArgumentNullException (nameof (other));
			}

			// This is a culture-sensitive comparison, so the sort order follows the localized
			// text.
			return string.Compare (Name, other.Name);
		}
	}
}
