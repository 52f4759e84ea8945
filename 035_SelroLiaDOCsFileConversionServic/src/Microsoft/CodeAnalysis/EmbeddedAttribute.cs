using System;

namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Empty marker attribute; it declares no members or usage restrictions.
    /// </summary>
    internal sealed partial class EmbeddedAttribute : Attribute {}
}
