using System;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// Holds a type so that lists of types compare by the type held (Operand keeps its registered
	/// derived classes in such a list).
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

		public override string ToString() => Type.ToString();
	}
}
