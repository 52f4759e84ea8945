/*
 * Internal GuidNameElement subtype for an object class, adding no members.
 */
using System;

namespace SelroLia.DOCs.Model.Logging
{
    [System.Diagnostics.DebuggerDisplay("ObjectClassElement: Name={Name}; Guid={Guid}")]
    internal sealed class ObjectClassElement : GuidNameElement
    {
        internal ObjectClassElement()
        { }
    }
}
