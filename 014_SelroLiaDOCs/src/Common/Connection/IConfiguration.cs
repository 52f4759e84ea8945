/*
 * Internal pairing of a configuration's Guid key with its name.
 */
using System;

namespace SelroLia.DOCs.Common.Connection
{
    internal interface IConfiguration
    {
        Guid Key { get; }
        String Name { get; }
    }
}
