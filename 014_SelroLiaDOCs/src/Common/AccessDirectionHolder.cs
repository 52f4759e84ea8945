/*
 * Wraps an AccessDirection in a reference type with value equality, and keeps one shared instance
 * per direction so callers need not allocate. ToString shows the enum description through
 * EnumDescriptionConverter.
 */
namespace SelroLia.DOCs.Common
{
	public sealed class AccessDirectionHolder
	{
		public static readonly AccessDirectionHolder Default = new AccessDirectionHolder(AccessDirection.Default);
		public static readonly AccessDirectionHolder Entity = new AccessDirectionHolder(AccessDirection.Entity);
		public static readonly AccessDirectionHolder Children = new AccessDirectionHolder(AccessDirection.Children);

		public AccessDirectionHolder(AccessDirection value)
		{
			Value = value;
		}

		public AccessDirection Value { get; }

		/// <summary>
		/// Any value other than Children or Entity falls back to the shared Default instance
		/// instead of throwing.
		/// </summary>
		public static AccessDirectionHolder GetHolder(AccessDirection value)
		{
			switch (value)
			{
				case AccessDirection.Children:
					return Children;
				case AccessDirection.Entity:
					return Entity;

				default:
					return Default;
			}
		}

		public override string ToString() => EnumDescriptionConverter.GetEnumDescription(Value);

		public override int GetHashCode() => Value.GetHashCode();

		public override bool Equals(object obj)
		{
			return obj is AccessDirectionHolder other && other.Value == Value;
		}
	}
}
