/*
 * Marker attribute with no data, allowed only on methods.
 */
using System;

namespace SelroLia.DOCs.RPC.Services
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class IsOneWayOperationAttribute : Attribute
    {
    }
}
