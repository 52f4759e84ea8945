#pragma warning disable
namespace Microsoft.CodeAnalysis 
{
    /// <summary>
    /// This is a marker attribute with no members. Only its presence on a type carries meaning.
    /// </summary>
    internal sealed partial class EmbeddedAttribute : System.Attribute 
    { 
    }
}
#pragma warning restore
