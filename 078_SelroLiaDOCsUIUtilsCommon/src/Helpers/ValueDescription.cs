/*
 * Pairs a display name with a value. Equality, hash code and text all use Name alone, so two
 * descriptions with the same name but different values count as equal.
 */
using System;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers
{
	public class ValueDescription
	{
		#region Constructors

		public ValueDescription(
			string name,
			object value)
		{
			if (String.IsNullOrWhiteSpace(name))
			{
				throw new ArgumentNullException(nameof(name));
			}

			Name = name;
			Value = value;
		}

		#endregion Constructors

		#region Methods

		public override bool Equals(
			object obj)
		{
			return ((obj is ValueDescription other)) &&
				(Name == other.Name);
		}

		public override int GetHashCode() => Name.GetHashCode();

		public override string ToString() => Name;

		#endregion Methods

		#region Properties

		public string Name { get; }

		public object Value { get; }

		public object Tag { get; set; }

		#endregion Properties
	}
}
