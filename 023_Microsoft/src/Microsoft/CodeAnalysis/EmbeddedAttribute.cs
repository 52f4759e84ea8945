/*
 * Declares an empty, sealed internal attribute hidden from editor browsing.
 */
using System.ComponentModel;

namespace Microsoft.CodeAnalysis
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}
