/*
 * GuidNameElement subtype for a reference object; it adds only a distinct type and debugger text.
 */
using System;

namespace SelroLia.DOCs.Model.Logging
{
    [System.Diagnostics.DebuggerDisplay("ReferenceObjectElement: Name={Name}; Guid={Guid}")]
    public sealed class ReferenceObjectElement : GuidNameElement
    {
        internal ReferenceObjectElement()
        { }
    }
}
