/*
 * Exposes a configuration's GUID key and its name, both read-only.
 */
using System;

namespace SelroLia.PdmFramework.Login
{
    internal interface IConfiguration
    {
        Guid Key { get; }
        string Name { get; }
    }
}
