/*
 * Declares, inside this assembly, attribute types under the names that C# uses for
 * nullable-reference and ref-safety metadata. Each type is internal and sealed, allowed once per
 * target and not inherited. The three types in System.Runtime.CompilerServices only keep their
 * constructor arguments in public readonly fields.
 */
namespace Microsoft.CodeAnalysis
{
	using System;

	/// <summary>
	/// https://github.com/dotnet/roslyn/blob/main/src/Dependencies/CodeAnalysis.Threading/EmbeddedAttribute.cs
	/// </summary>
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = false)]
	internal sealed class EmbeddedAttribute : Attribute
	{
	}

}

namespace System.Runtime.CompilerServices
{
	/// <summary>
	/// https://github.com/dotnet/roslyn/blob/main/src/Setup/EmbeddedAttributes/NullableAttribute.cs
	/// </summary>
	[AttributeUsage(
		AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter,
		AllowMultiple = false,
		Inherited = false)]
	internal sealed class NullableAttribute : Attribute
	{
		public readonly byte[] NullableFlags;

		/// <summary>
		/// The single-byte form wraps the value in a new one-element array. The array form stores
		/// the passed array itself, so a null argument leaves NullableFlags null.
		/// </summary>
		public NullableAttribute(byte value) => NullableFlags = new byte[] { value };
		public NullableAttribute(byte[] value) => NullableFlags = value;
	}

	/// <summary>
	/// https://github.com/dotnet/roslyn/blob/main/src/Setup/EmbeddedAttributes/NullableContextAttribute.cs
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
	internal sealed class NullableContextAttribute : Attribute
	{
		public readonly byte Flag;

		/// <summary>
		/// The one flag byte is stored as given.
		/// </summary>
		public NullableContextAttribute(byte value) => Flag = value;
	}

	/// <summary>
	/// https://github.com/dotnet/roslyn/blob/main/src/Setup/EmbeddedAttributes/RefSafetyRulesAttribute.cs
	/// </summary>
	[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
	internal sealed class RefSafetyRulesAttribute : Attribute
	{
		public readonly int Version;

		/// <summary>
		/// The version number is kept exactly as passed, with no range check.
		/// </summary>
		public RefSafetyRulesAttribute(int version) => this.Version = version;
	}
}
