/*
 * Defines an empty, sealed marker attribute with only a parameterless constructor.
 */
namespace Microsoft.CodeAnalysis
{
    sealed class EmbeddedAttribute : System.Attribute
    {
        public EmbeddedAttribute() { }
    }
}
