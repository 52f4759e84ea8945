using System;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// Wraps a Type so that lists of registered types compare entries by the type they hold.
	/// </summary>
	public sealed class TypeHolder : IEquatable<TypeHolder>
	{
		public TypeHolder(Type type)
		{
			Type = type ?? throw new ArgumentNullException(nameof(type));
		}

		public Type Type { get; }

		public bool Equals(TypeHolder other) => other != null && other.Type == Type;

		public override bool Equals(object obj) => Equals(obj as TypeHolder);

		public override int GetHashCode() => Type.GetHashCode();

		public override string ToString() => Type.FullName;
	}
}
