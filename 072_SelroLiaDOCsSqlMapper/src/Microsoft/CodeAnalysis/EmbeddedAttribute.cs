// ReSharper disable once CheckNamespace
namespace Microsoft.CodeAnalysis
{
	/// <summary>
	/// Declared in Microsoft.CodeAnalysis so it is recognised by that full name.
	/// </summary>
	internal sealed class EmbeddedAttribute : System.Attribute
	{
	}
}
