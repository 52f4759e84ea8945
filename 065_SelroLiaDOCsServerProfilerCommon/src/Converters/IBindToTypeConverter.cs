/*
 * Resolves an assembly and type name pair to a Type; a caller can check CanBindToType before
 * calling BindToType.
 */
using System;

namespace SelroLia.DOCs.ServerProfiler.Common.Converters
{
    public interface IBindToTypeConverter
    {
        bool CanBindToType(string assemblyName, string typeName);
        Type BindToType(string assemblyName, string typeName);
    }
}
