/*
 * Base for per-parameter converter factories: each subclass returns a TypeConverter for a given
 * macro context and process parameter descriptor.
 */
using System.ComponentModel;

using SelroLia.DOCs.Model.AccessControl;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Processes.Parameters.Converters
{
    internal abstract class ParameterTypeConverter
    {
        internal abstract TypeConverter GetConverter( MacroContext context, ProcessParameterDescriptor descriptor );
    }
}
