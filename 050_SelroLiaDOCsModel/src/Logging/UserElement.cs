/*
 * GuidNameElement subtype for a user, with no members beyond the base.
 */
using System;

namespace SelroLia.DOCs.Model.Logging
{
    [System.Diagnostics.DebuggerDisplay("UserElement: Name={Name}; Guid={Guid}")]
    public sealed class UserElement : GuidNameElement
    {
        internal UserElement()
        { }
    }
}
