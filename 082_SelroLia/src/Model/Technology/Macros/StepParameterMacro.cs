/*
 * Binds the generic parameter macro to the step-specific provider, context and reference types, so
 * the generated Formula class derives from StepParameterMacroProvider and its constructor takes a
 * StepParameterMacroContext.
 */
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.FileOperations;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Securities;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Security;
using SelroLia.DOCs.Model.ObjectFilter;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Security.Local;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Settings;
using SelroLia.DOCs.Common.ExtensionMethods;
using SelroLia.DOCs.Model.OData;
using SelroLia.DOCs.Resources;
using SelroLia.Model.Technology.References;
using SelroLia.Model.Technology.Macros.Expressions;
using SelroLia.Model.Technology.Macros;
using SelroLia.Technology.References;
using SelroLia.Model.Technology;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.Model.Technology.References.Documents;
using SelroLia.Model.Technology.References.TechnologyElements;
using SelroLia.DOCs.Model.Plugins.Technology;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.Model.Technology.Macros.Expressions.CadAccessors;

namespace SelroLia.Model.Technology.Macros
{
    /// <summary>
    /// Макрос параметра шага технологии.
    /// </summary>
    public class StepParameterMacro : ParameterMacro<StepParameterMacroProvider, StepParameterMacroContext, TechnologicalStepParameterReference>
    {
        /// <summary>
        /// Passes everything to the base constructor, which throws ArgumentException on a null
        /// context. A null, empty or whitespace expression makes Calculate return defaultValue
        /// without ever compiling a macro.
        /// </summary>
        public StepParameterMacro(StepParameterMacroContext context, string expression, string defaultValue)
            :base(context, expression, defaultValue) { }
    }
}
