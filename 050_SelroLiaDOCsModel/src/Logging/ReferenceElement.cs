/*
 * GuidNameElement subtype for a reference; only its type and debugger text differ.
 */
using System;

namespace SelroLia.DOCs.Model.Logging
{
    [System.Diagnostics.DebuggerDisplay("ReferenceElement: Name={Name}; Guid={Guid}")]
    public sealed class ReferenceElement : GuidNameElement
    {
        internal ReferenceElement()
        { }
    }
}
