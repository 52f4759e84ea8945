using System;

namespace Microsoft.CodeAnalysis
{
    internal sealed partial class EmbeddedAttribute : Attribute
    {
    }
}
