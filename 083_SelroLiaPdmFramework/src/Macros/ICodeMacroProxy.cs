/*
 * Declares a macro proxy that runs a named entry point with any number of arguments.
 */
using System;

namespace SelroLia.PdmFramework.Macros
{
    public interface ICodeMacroProxy
    {
        Object Run(String entryPoint, params Object[] parameters);
    }
}
