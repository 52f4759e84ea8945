/*
 * One element property derived from a grouped property. It remembers its group, a display name for
 * ToString, and optional serialized data. Its identity is the pair of name and group, which Equals
 * and GetHashCode both use.
 */
using System;

using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.Processes.Properties
{
	internal sealed class LinkedPropertyInfo : ConnectedPropertyInfo
	{
		#region Ctor

		private LinkedPropertyInfo(LinkedPropertyInfo source)
			: base(source)
		{
			GroupProperty = source.GroupProperty;
			NameWrap = source.NameWrap;
			SerializeData = source.SerializeData;
		}

		internal LinkedPropertyInfo(ConnectedGroupedPropertyInfo groupProperty, string name, PropertyType type, Type returnType, string selectCode, string nameWrap)
			: base(name, name, type, returnType, selectCode)
		{
			GroupProperty = groupProperty ?? throw new ArgumentNullException(nameof(groupProperty));
			// A null or empty display name falls back to the plain name.
			NameWrap = string.IsNullOrEmpty(nameWrap) ? name : nameWrap;
		}

		#endregion

		#region Properties

		public ConnectedGroupedPropertyInfo GroupProperty { get; }

		internal string NameWrap { get; }

		/// <summary>
		/// Settable so the creating group can fill it through an object initializer. Copy carries
		/// it over.
		/// </summary>
		internal string SerializeData { get; set; }

		#endregion

		#region Methods

		#region Override

		public override bool Equals(object obj)
		{
			LinkedPropertyInfo property = obj as LinkedPropertyInfo;
			// Unless the group type overloads ==, groups are compared as references, so equal
			// names in different group objects do not match.
			return (property != null) && (Name == property.Name) && (GroupProperty == property.GroupProperty);
		}

		public override int GetHashCode()
		{
			// Combines the same two parts that Equals compares, keeping equal objects at equal
			// hash codes.
			return Name.GetHashCode() ^ GroupProperty.GetHashCode();
		}

		#endregion

		#region Clone

		public sealed override ConnectedPropertyInfo Copy()
		{
			return new LinkedPropertyInfo(this);
		}

		#endregion

		public override string ToString()
		{
			return NameWrap;
		}

		#endregion
	}
}
