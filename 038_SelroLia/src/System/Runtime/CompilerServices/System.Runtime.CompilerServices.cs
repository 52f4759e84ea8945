namespace System.Runtime.CompilerServices
{
	using CodeDom.Compiler;
	using Diagnostics.CodeAnalysis;

	/// <summary>
	/// Indicates that the attributed type is to be used as an interpolated string handler.
	/// </summary>
	[CompilerGenerated]
	[ExcludeFromCodeCoverage]
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
	internal sealed class InterpolatedStringHandlerAttribute : Attribute
	{ }

	/// <summary>
	/// Indicates that a method should be called by the module initializer of its containing module.
	/// </summary>
	[CompilerGenerated]
	[ExcludeFromCodeCoverage]
	[AttributeUsage(AttributeTargets.Method, Inherited = false)]
	internal sealed class ModuleInitializerAttribute : Attribute
	{ }

	/// <summary>
	/// Specifies that a type has required members or that a member is required.
	/// </summary>
	[CompilerGenerated]
	[ExcludeFromCodeCoverage]
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
	internal sealed class RequiredMemberAttribute : Attribute
	{ }
}

namespace System.Diagnostics.CodeAnalysis
{
	using System.Runtime.CompilerServices;

	/// <summary>Specifies that null is allowed as an input even if the corresponding type disallows it.</summary>
	[CompilerGenerated]
	[ExcludeFromCodeCoverage]
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, Inherited = false)]
	internal sealed class AllowNullAttribute : Attribute
	{ }

	/// <summary>Specifies that a method will never return under any circumstance.</summary>
	[CompilerGenerated]
	[ExcludeFromCodeCoverage]
	[AttributeUsage(AttributeTargets.Method, Inherited = false)]
	internal sealed class DoesNotReturnAttribute : Attribute
	{ }

	/// <summary>Specifies that when a method returns <see cref="ReturnValue"/>, the parameter may be <see langword="null" /> even if the corresponding type disallows it.</summary>
	[CompilerGenerated]
	[ExcludeFromCodeCoverage]
	[AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
	internal sealed class MaybeNullWhenAttribute : Attribute
	{
		/// <summary>Initializes the attribute with the specified return value condition.</summary>
		/// <param name="returnValue">
		/// The return value condition. If the method returns this value, the associated parameter may be <see langword="null" />.
		/// </param>
		public MaybeNullWhenAttribute(bool returnValue) => ReturnValue = returnValue;

		/// <summary>Gets the return value condition.</summary>
		public bool ReturnValue { get; }
	}

	/// <summary>Specifies that when a method returns <see cref="ReturnValue"/>, the parameter will not be <see langword="null" /> even if the corresponding type allows it.</summary>
	[CompilerGenerated]
	[ExcludeFromCodeCoverage]
	[AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
	internal sealed class NotNullWhenAttribute : Attribute
	{
		/// <summary>Initializes the attribute with the specified return value condition.</summary>
		/// <param name="returnValue">
		/// The return value condition. If the method returns this value, the associated parameter will not be <see langword="null" />.
		/// </param>
		public NotNullWhenAttribute(bool returnValue) => ReturnValue = returnValue;

		/// <summary>Gets the return value condition.</summary>
		public bool ReturnValue { get; }
	}

	/// <summary>
	/// Specifies that the attributed constructor sets all required members of the current type.
	/// </summary>
	[CompilerGenerated]
	[ExcludeFromCodeCoverage]
	[AttributeUsage(AttributeTargets.Constructor, AllowMultiple = false, Inherited = false)]
	internal sealed class SetsRequiredMembersAttribute : Attribute
	{ }
}
