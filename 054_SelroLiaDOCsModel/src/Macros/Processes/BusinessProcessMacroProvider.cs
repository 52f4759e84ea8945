/*
 * Base for macro providers over business process events. It binds the context data, records when
 * the provider was made, exposes process variables and starts linear subprocesses. Data is read
 * through GetData, which casts the context's real data, and the constructor refuses a null result.
 * Variables and Переменные share one lazily created accessor and differ only in the language they
 * set on it before returning it.
 */
using System;

using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Processes;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.Processes
{
    public abstract class BusinessProcessMacroProvider : ProcessMacroProvider
    {
        private ProcessVariableAccessor _variables;

        /// <summary>
        /// Set once by the property initializer when the provider is built, in local time; later
        /// reads return that same moment, not the current time.
        /// </summary>
        [Info(Language.EN, Summary = "Moment of event occurrence")]
        public DateTime RaiseEventTime { get; } = DateTime.Now;

        protected BusinessProcessMacroProvider(EventContext context)
            : base(context)
        {
            if (Data == null)
            {
                throw new InvalidOperationException("Invalid context data type");
            }
        }

        public BusinessProcessContextData Data => GetData<BusinessProcessContextData>();
        /// <summary>
        /// This is a plain cast. Real data of another type throws InvalidCastException, while null
        /// passes through as null and is caught by the constructor check.
        /// </summary>
        protected T GetData<T>()
            where T : BusinessProcessContextData => (T)Context.Data.GetRealData();
        private ProcessVariableAccessor GetVariables(Language language)
        {
            // The ??= operator builds the accessor on first use only, and CurrentLanguage is then
            // overwritten on every call. For example, after reading Variables and then Переменные,
            // the one shared instance is set to RU.
            var variables = _variables ??= Data.CreateProxyVariables(ProcessVariableAccessor.CreateInstance, Context);
            variables.CurrentLanguage = language;
            return variables;
        }

        [Info(Language.EN, FullName = "Variable", ShortHelp = "Variables[\"variableName\"]")]
        [RegisterProperty(Type = PropertyType.Variable)]
        [RegisterProperty(parentContext: "ParentVariables", Type = PropertyType.ParentVariable)]
        public ProcessVariableAccessor Variables => GetVariables(Language.EN);

        /// <summary>
        /// Delegates to the event context and returns its result unchanged; the Russian method
        /// forwards here.
        /// </summary>
        [Info(Language.EN, Summary = "Run Linear Subprocess")]
        public bool RunLinearSubprocess(string prototypeName) => Context.RunLinearSubprocess(prototypeName);

        [Info(Language.RU, FullName = "Переменная", ShortHelp = "Переменные[\"имяПеременной\"]", Key = "Variables")]
        public ProcessVariableAccessor Переменные => GetVariables(Language.RU);

        [Info(Language.RU, Summary = "Момент наступления события", Key = "RaiseEventTime")]
        public DateTime МоментНаступленияСобытия => RaiseEventTime;

        [Info(Language.RU, Summary = "Запустить линейный подпроцесс", ShortHelp = "ЗапуститьЛинейныйПодпроцесс(имяПрототипа)", Key = "RunLinearSubprocess")]
        public bool ЗапуститьЛинейныйПодпроцесс(string прототип) => RunLinearSubprocess(прототип);
    }
}
