namespace Microsoft.CodeAnalysis
{
    using System;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Marks the attribute as embedded in this assembly only, so it does not clash with the same
    /// type in other assemblies.
    /// </summary>
    [CompilerGenerated]
    [Embedded]
    internal sealed partial class EmbeddedAttribute : Attribute {
    }
}
