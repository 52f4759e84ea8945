/*
 * Gives macro code read access and value updates for a process's variables, bound to one event
 * context. The Variables and Context properties cast what the base accessor holds, so the
 * constructor must receive a ProcessVariableCollection and an EventContext. Reads return a proxy
 * built for the collection's current language.
 */
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References.Files;

namespace SelroLia.DOCs.Model.Macros.ObjectModel.Processes
{
    public class ProcessVariableAccessor : VariableAccessor
    {
        internal ProcessVariableAccessor(ProcessVariableCollection variables, EventContext context)
            : base(variables, context)
        {
        }

        internal static ProcessVariableAccessor CreateInstance(ProcessVariableCollection variables, EventContext context)
        {
            return new ProcessVariableAccessor(variables, context);
        }

        protected new ProcessVariableCollection Variables
        {
            get { return (ProcessVariableCollection)base.Variables; }
        }

        protected internal new EventContext Context
        {
            get { return (EventContext)base.Context; }
        }
            
        /// <summary>
        /// The language is stored on the collection, so setting it here also changes the proxies
        /// returned by any other accessor over the same collection.
        /// </summary>
        protected internal Language CurrentLanguage
        {
            get { return Variables.CurrentLanguage; }
            set { Variables.CurrentLanguage = value; }
        }

        public new dynamic this[string variableName]
        {
            get
            {
                ProcessVariable variable = VariableHelper.FindVariable(Context.Data, Variables, variableName);

                return variable?.GetProxyValue(Context, CurrentLanguage);
            }
            set
            {
                var variable = VariableHelper.FindVariable(Context.Data, Variables, variableName);

                // An assignment to a name with no matching variable is silently ignored; this
                // accessor never creates variables.
                if (variable != null)
                    variable.Value = variable.GetRealValue(Context, value);
            }
        }
    }
}
