using System;

namespace SelroLia.DOCs.RPC.ObjectSubstitute.DateTimeFormatters
{
    /// <summary>
    /// Changes the DateTime values of an object in place to the given kind.
    /// </summary>
    public delegate void ModifyDelegate<in T>(T value, DateTimeKind toZone);
}
