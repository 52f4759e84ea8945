/*
 * Exposes macro members for a process state that is handling an exception: the name of the active
 * exception handler's type, plus Exit and Complete actions. Each English member has a Russian
 * counterpart whose Info attribute names the English member as Key. Both versions call the same
 * Data methods with the same arguments. Exit overloads all go through Data.ExitToStateCore with
 * the provider's Context. Complete overloads go through Data.Complete with either a transition
 * collection or null.
 */
using System.Collections.Generic;

using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Objects.Exceptions;
using SelroLia.DOCs.Model.References.ActiveAction;

namespace SelroLia.DOCs.Model.Macros.Processes
{
    public abstract class EnterExceptionStateMacroProvider : StateMacroProvider
    {
        protected EnterExceptionStateMacroProvider(EventContext context)
            : base(context)
        {

        }

        /// <summary>
        /// Takes the exception data from the active action, finds its handler through
        /// ActiveActionManager and returns the handler type's name in the requested language, so
        /// ExceptionType and ТипИсключения differ only in the language passed.
        /// </summary>
        private string GetExceptionType(Language language) => ActiveActionManager.GetHandler(Data.ActiveAction.GetData<SelroLia.DOCs.Model.References.ActiveActions.ActiveActionExceptionData>()).HandlerType.GetName(language);

        [Info(Language.EN, Summary = "Exception type")]
        public string ExceptionType => GetExceptionType(Language.EN);

        [Info(Language.EN, Summary = "Exit")]
        public bool Exit(RefObjList objects = null, Dictionary<string, object> localVariables = null, string comment = null)
            => Data.ExitToStateCore(Context, null, objects, localVariables, comment);

        [Info(Language.EN, Summary = "Exit (state)")]
        public bool Exit(string state, RefObjList objects = null, Dictionary<string, object> localVariables = null, string comment = null)
            => Data.ExitToStateCore(Context, state, objects, localVariables, comment);

        [Info(Language.EN, Summary = "Exit (states)")]
        public bool Exit(ICollection<string> states, RefObjList objects = null, Dictionary<string, object> localVariables = null, string comment = null)
        {
            // A null collection behaves exactly like the overload without a state instead of
            // exiting nowhere.
            if (states == null)
            {
                return Data.ExitToStateCore(Context, null, objects, localVariables, comment);
            }

            var result = false;
            // Every state gets its own ExitToStateCore call with the same objects, variables and
            // comment, and the loop keeps going after a success. The result is true if any call
            // returned true; for states {"A","B"} where only B succeeds it is true, and an empty
            // collection makes no call and returns false.
            foreach (var state in states)
            {
                result |= Data.ExitToStateCore(Context, state, objects, localVariables, comment);
            }
            return result;
        }

        [Info(Language.EN, Summary = "Complete")]
        public bool Complete(RefObjList objects = null, string comment = null)
            => Data.Complete(null, objects, comment);

        [Info(Language.EN, Summary = "Complete (transition)")]
        public bool Complete(string transition, RefObjList objects = null, string comment = null)
        {
            // A blank or whitespace name becomes null, so Complete("  ") acts like Complete()
            // rather than sending a one-item list with an empty transition name.
            var transitions = string.IsNullOrWhiteSpace(transition) ? null : new string[] { transition };
            return Data.Complete(transitions, objects, comment);
        }

        [Info(Language.EN, Summary = "Complete (transitions)")]
        public bool Complete(ICollection<string> transitions, RefObjList objects = null, string comment = null)
            => Data.Complete(transitions, objects, comment);

        /// <summary>
        /// The Russian members repeat the English ones, and Key links each to the English member of
        /// the same behaviour.
        /// </summary>
        [Info(Language.RU, Summary = "Тип исключения", Key = "ExceptionType")]
        public string ТипИсключения => GetExceptionType(Language.RU);

        [Info(Language.RU, Summary = "Выйти", Key = "Exit")]
        public bool Выйти(Объекты объекты = null, Dictionary<string, object> локальныеПеременные = null, string комментарий = null)
            => Data.ExitToStateCore(Context, null, объекты, локальныеПеременные, комментарий);

        [Info(Language.RU, Summary = "Выйти (состояние)", Key = "Exit")]
        public bool Выйти(string состояние, Объекты объекты = null, Dictionary<string, object> локальныеПеременные = null, string комментарий = null)
            => Data.ExitToStateCore(Context, состояние, объекты, локальныеПеременные, комментарий);

        [Info(Language.RU, Summary = "Выйти (состояния)", Key = "Exit")]
        public bool Выйти(ICollection<string> состояния, Объекты объекты = null, Dictionary<string, object> локальныеПеременные = null, string комментарий = null)
        {
            if (состояния == null)
            {
                return Data.ExitToStateCore(Context, null, объекты, локальныеПеременные, комментарий);
            }

            // Same aggregation as the English overload: true if any exit succeeds, false for an
            // empty collection.
            var result = false;
            foreach (var state in состояния)
            {
                result |= Data.ExitToStateCore(Context, state, объекты, локальныеПеременные, комментарий);
            }
            return result;
        }

        [Info(Language.RU, Summary = "Завершить", Key = "Complete")]
        public bool Завершить(Объекты объекты = null, string комментарий = null)
            => Data.Complete(null, объекты, комментарий);

        [Info(Language.RU, Summary = "Завершить (переход)", Key = "Complete")]
        public bool Завершить(string переход, Объекты объекты = null, string комментарий = null)
        {
            // Same blank-name rule as the English single-transition overload.
            var переходы = string.IsNullOrWhiteSpace(переход) ? null : new string[] { переход };
            return Data.Complete(переходы, объекты, комментарий);
        }

        [Info(Language.RU, Summary = "Завершить (переходы)", Key = "Complete")]
        public bool Завершить(ICollection<string> переходы, Объекты объекты = null, string комментарий = null)
            => Data.Complete(переходы, объекты, комментарий);
    }
}
