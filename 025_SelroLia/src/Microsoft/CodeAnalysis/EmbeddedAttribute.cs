/*
 * Defines an internal, sealed marker attribute with no members. It can be applied once to a
 * module, type or member, is not inherited, and is excluded from code coverage.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Microsoft.CodeAnalysis
{
	[ExcludeFromCodeCoverage]
	[AttributeUsage(AttributeTargets.Module | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
	internal sealed class EmbeddedAttribute : Attribute
	{ }
}
