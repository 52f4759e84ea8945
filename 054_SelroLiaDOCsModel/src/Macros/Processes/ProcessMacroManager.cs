/*
 * Creates a new C# macro object in the macros reference for a process procedure, prefilled with a
 * skeleton class deriving from the chosen macro provider. The provider is either passed directly
 * or taken from the event's default provider. A condition-branching provider gets a Calculate
 * method returning bool; any other provider gets an empty Run override. The macro's name combines
 * a resource text with the procedure name, and its references are set to the processes assembly.
 */
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Macros.Analyzers;
using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types;
using System;
using SelroLia.DOCs.Model.Processes.Mail;
using SelroLia.DOCs.Model.References.Macros;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.References.Users.Accounts;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros.Analyzers;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Compilation;
using SelroLia.DOCs.Model.Macros.CodeAnalysis.LanguageProperty;
using SelroLia.DOCs.Model.Macros.ObjectModel.Processes;
using Res = SelroLia.DOCs.Model.Processes.Resources.Strings.Texts;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Notifications;

namespace SelroLia.DOCs.Model.Macros.Processes
{
    public static class ProcessMacroManager
    {
        private const string _references = "SelroLia.DOCs.Model.Processes.dll";
        /// <summary>
        /// {0} puts the reference assembly name in the leading comment and {1} the provider type
        /// name; doubled braces become literal braces after string.Format.
        /// </summary>
        private const string _codeTemplate =
@"/*
{0}
*/

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.Processes;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.References;

public class Macro : {1}
{{
    public Macro(EventContext context) : base(context) {{ }}

    public override void Run()
    {{

    }}

}}";
        private const string _codeWithResultTemplate =
@"/*
{0}
*/

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.Processes;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.References;

public class Macro : {1}
{{
    public Macro(EventContext context) : base(context) {{ }}

    public {2} Calculate() => {3};
}}";

        public static Macro CreateProcessingMacro(ProcedureReferenceObject procedure, ProcessEvent processEvent)
        {
            // A null event gives a null provider type, which the overload below rejects with
            // ArgumentNullException.
            return CreateProcessingMacro(procedure, processEvent?.GetDefaultMacroProvider());
        }

        public static Macro CreateProcessingMacro(ProcedureReferenceObject procedure, Type macroProviderType)
        {
            if (procedure == null)
            {
                throw new ArgumentNullException("procedure");
            }
            if (macroProviderType == null)
            {
                throw new ArgumentNullException("macroProviderType");
            }

            string procedureName = procedure.Name;
            // A blank name becomes null, which string concatenation treats as empty, so the macro
            // is named with the resource text alone; a procedure named Approval gives the text
            // followed by " - Approval".
            procedureName = string.IsNullOrWhiteSpace(procedureName) ? null : " - " + procedureName;
            string macroProviderName = macroProviderType.Name;
            string code;

            if (macroProviderType == typeof(ConditionBranchingObjectMacroProvider))
            {
                // With {2} as bool and {3} as default, the skeleton reads "public bool Calculate()
                // => default;", which compiles and returns false until edited.
                code = string.Format(_codeWithResultTemplate, new object[] { _references, macroProviderName, "bool", "default" });
            }
            else
            {
                code = string.Format(_codeTemplate, _references, macroProviderName);
            }

            MacroReference macros = procedure.Reference.Connection.References.Macros;

            // The object is created from the CSharpMacro class of the procedure connection's
            // macros reference and cast to Macro; this method fills in its name, references and
            // code and returns it.
            Macro logMacro = (Macro)(CodeMacro)macros.CreateReferenceObject(macros.Classes.CSharpMacro);
            logMacro.Name.Value = Res.ProcedureText + procedureName;
            logMacro.References.Value = _references;
            logMacro.Code.Value = code;

            return logMacro;
        }
    }
}
