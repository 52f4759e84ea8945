/*
 * Exposes to macros the starting of named business processes, the starting of linear processes and
 * the completion of process states, all passed on to an IBusinessProcessesAccessor. English and
 * Russian public overloads call private Core methods. These methods check the required names, cast
 * ObjectAccessor arguments to ReferenceObject, and call the accessor with the shared MacroContext
 * and a callback from it. A single object is wrapped with AsArray, while lists are projected
 * lazily with Select. The Run methods return the accessor's boolean result, and Complete returns
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
    /// <summary>
    /// Holds no state besides the context and the accessor it delegates to; both are set once in
    /// the constructor.
    /// </summary>
    public class BusinessProcessesReferenceAccessor : MarshalByRefObject
    {
        private readonly IBusinessProcessesAccessor _accessor;

        internal BusinessProcessesReferenceAccessor(MacroContext macroContext, IBusinessProcessesAccessor accessor)
        {
            Context = macroContext;
            Context.Register(this);

            // The accessor is checked after Context.Register has already run, so a null accessor
            // throws only after registration.
            _accessor = accessor ?? throw new ArgumentNullException(nameof(accessor));
        }

        internal MacroContext Context { get; }

        /// <summary>
        /// Returning null gives this remoting object an unlimited lease, so its proxy stays valid
        /// for as long as the macro holds it.
        /// </summary>
        public override Object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// A single object, including the null passed by the object-less Run, goes through the cast
        /// and AsArray; a null appendant list stays null through ?.Select.
        /// </summary>
        private bool RunCore(string name, ObjectAccessor @object, IEnumerable<ObjectAccessor> appendantObjects, Dictionary<string, Object> variables, bool showDialog, string variablesTemplate, string begin)
        {
            // Context.CreateRunBusinessProcessContext is handed to the accessor, which receives it
            // together with the context, the name and the objects.
            return _accessor.Run(Context,
                                name,
                                ((ReferenceObject)@object).AsArray(),
                                appendantObjects?.Select(obj => (ReferenceObject)obj),
                                variables, showDialog, variablesTemplate, begin,
                                Context.CreateRunBusinessProcessContext);
        }

        /// <summary>
        /// Select is deferred, so each ObjectAccessor is converted only when the accessor
        /// enumerates the sequence, and any conversion failure shows up inside that call.
        /// </summary>
        private bool RunCore(string name, IEnumerable<ObjectAccessor> objects, IEnumerable<ObjectAccessor> appendantObjects, Dictionary<string, Object> variables, bool showDialog, string variablesTemplate, string begin)
        {
            return _accessor.Run(Context,
                                name,
                                objects?.Select(obj => (ReferenceObject)obj),
                                appendantObjects?.Select(obj => (ReferenceObject)obj),
                                variables, showDialog, variablesTemplate, begin,
                                Context.CreateRunBusinessProcessContext);
        }

        private bool RunLinearCore(ObjectAccessor @object)
        {
            // The overloads without a prototype always pass a null prototype name and true for
            // showing the dialog, whatever the caller wants.
            return _accessor.RunLinear(Context, null, ((ReferenceObject)@object).AsArray(), true, Context.ShowLinearBusinessProcessDialog);
        }

        private bool RunLinearCore(IEnumerable<ObjectAccessor> objects)
        {
            return _accessor.RunLinear(Context, null, objects?.Select(obj => (ReferenceObject)obj), true, Context.ShowLinearBusinessProcessDialog);
        }

        private bool RunLinearCore(string prototypeName, ObjectAccessor @object, bool showDialog)
        {
            // Blank or whitespace-only names count as missing and raise ArgumentNullException
            // rather than ArgumentException.
            if (string.IsNullOrWhiteSpace(prototypeName))
            {
                throw new ArgumentNullException(nameof(prototypeName));
            }

            return _accessor.RunLinear(Context, prototypeName, ((ReferenceObject)@object).AsArray(), showDialog, Context.ShowLinearBusinessProcessDialog);
        }

        /// <summary>
        /// List counterpart of the overload above, with the same prototype check and a lazily
        /// projected, possibly null object list.
        /// </summary>
        private bool RunLinearCore(string prototypeName, IEnumerable<ObjectAccessor> objects, bool showDialog)
        {
            if (string.IsNullOrWhiteSpace(prototypeName))
            {
                throw new ArgumentNullException(nameof(prototypeName));
            }

            return _accessor.RunLinear(Context, prototypeName, objects?.Select(obj => (ReferenceObject)obj), showDialog, Context.ShowLinearBusinessProcessDialog);
        }

        private void CompleteCore(string process, string state, string solution, IEnumerable<ObjectAccessor> objects, string comment)
        {
            // Both process and state are required; solution, objects and comment may be null and
            // are passed on as they are.
            if (string.IsNullOrWhiteSpace(process))
            {
                throw new ArgumentNullException(nameof(process));
            }

            if (string.IsNullOrWhiteSpace(state))
            {
                throw new ArgumentNullException(nameof(state));
            }

            // Unlike the Run paths, Complete passes no context callback and returns nothing.
            _accessor.Complete(Context, process, state, solution, objects?.Select(obj => (ReferenceObject)obj), comment);
        }

        /// <summary>
        /// Has no Info attribute, unlike its overloads; the (ObjectAccessor) cast on null picks the
        /// single-object RunCore instead of the list overload.
        /// </summary>
        public bool Run(string name, Dictionary<string, Object> variables = null, bool showDialog = true, string variablesTemplate = null, string begin = null, RefObjList appendantObjects = null)
        {
            return RunCore(name, (ObjectAccessor)null, appendantObjects, variables, showDialog, variablesTemplate, begin);
        }

        /// <summary>
        /// refObj becomes a one-element array; for example, Run("X", obj) reaches the accessor with
        /// a sequence of one ReferenceObject.
        /// </summary>
        [Info(Language.EN, "Run", EndsWithSemicolon = true)]
        public bool Run(string name, RefObj refObj, Dictionary<string, Object> variables = null, bool showDialog = true, string variablesTemplate = null, string begin = null, RefObjList appendantObjects = null)
        {
            return RunCore(name, refObj, appendantObjects, variables, showDialog, variablesTemplate, begin);
        }

        [Info(Language.EN, "Run (name, objects)", EndsWithSemicolon = true)]
        public bool Run(string name, RefObjList objects, Dictionary<string, Object> variables = null, bool showDialog = true, string variablesTemplate = null, string begin = null, RefObjList appendantObjects = null)
        {
            return RunCore(name, objects, appendantObjects, variables, showDialog, variablesTemplate, begin);
        }

        /// <summary>
        /// Has no Info attribute; it starts a linear process with no objects, no prototype and the
        /// dialog shown.
        /// </summary>
        public bool RunLinearProcess()
        {
            return RunLinearCore((ObjectAccessor)null);
        }

        [Info(Language.EN, "Run linear process", EndsWithSemicolon = true)]
        public bool RunLinearProcess(RefObj refObj)
        {
            return RunLinearCore(refObj);
        }

        [Info(Language.EN, "Run linear process (objects)", EndsWithSemicolon = true)]
        public bool RunLinearProcess(RefObjList objects)
        {
            return RunLinearCore(objects);
        }

        /// <summary>
        /// Prototype-only variant: the prototype must be non-blank, and a null object is sent down
        /// the single-object path.
        /// </summary>
        public bool RunLinearProcess(string prototype, bool showDialog = true)
        {
            return RunLinearCore(prototype, (ObjectAccessor)null, showDialog);
        }

        [Info(Language.EN, "Run linear process (prototype, object)", EndsWithSemicolon = true)]
        public bool RunLinearProcess(string prototype, RefObj refObj, bool showDialog = true)
        {
            return RunLinearCore(prototype, refObj, showDialog);
        }

        [Info(Language.EN, "Run linear process (prototype, objects)", EndsWithSemicolon = true)]
        public bool RunLinearProcess(string prototype, RefObjList objects, bool showDialog = true)
        {
            return RunLinearCore(prototype, objects, showDialog);
        }

        /// <summary>
        /// The optional parameters default to null and reach CompleteCore unchanged.
        /// </summary>
        [Info(Language.EN, "Complete", EndsWithSemicolon = true)]
        public void Complete(string process, string state, string solution = null, RefObjList objects = null, string comment = null)
        {
            CompleteCore(process, state, solution, objects, comment);
        }

        #region Russian Method Definitions
        /// <summary>
        /// The Russian members mirror the English overloads one to one, call the same Core methods
        /// and share the defaults; the members without Info here correspond to the English ones
        /// without it.
        /// </summary>
        public bool Запустить(string наименование, Dictionary<string, Object> переменные = null, bool показыватьДиалог = true, string шаблонПеременных = null, string начало = null, Объекты вспомогательныеОбъекты = null)
        {
            return RunCore(наименование, (ObjectAccessor)null, вспомогательныеОбъекты, переменные, показыватьДиалог, шаблонПеременных, начало);
        }

        [Info(Language.RU, "Запустить", EndsWithSemicolon = true, Key = "Run")]
        public bool Запустить(string наименование, Объект объект, Dictionary<string, Object> переменные = null, bool показыватьДиалог = true, string шаблонПеременных = null, string начало = null, Объекты вспомогательныеОбъекты = null)
        {
            // The explicit cast selects the single-object RunCore overload for Объект, so it is
            // not treated as a list.
            return RunCore(наименование, (ObjectAccessor)объект, вспомогательныеОбъекты, переменные, показыватьДиалог, шаблонПеременных, начало);
        }

        [Info(Language.RU, "Запустить (наименование, объекты)", EndsWithSemicolon = true, Key = "Run")]
        public bool Запустить(string наименование, Объекты объекты, Dictionary<string, Object> переменные = null, bool показыватьДиалог = true, string шаблонПеременных = null, string начало = null, Объекты вспомогательныеОбъекты = null)
        {
            return RunCore(наименование, объекты, вспомогательныеОбъекты, переменные, показыватьДиалог, шаблонПеременных, начало);
        }

        public bool ЗапуститьЛинейныйПроцесс()
        {
            return RunLinearCore((ObjectAccessor)null);
        }

        [Info(Language.RU, "Запустить линейный процесс", EndsWithSemicolon = true, Key = "RunLinearProcess")]
        public bool ЗапуститьЛинейныйПроцесс(Объект объект)
        {
            return RunLinearCore(объект);
        }

        [Info(Language.RU, "Запустить линейный процесс (объекты)", EndsWithSemicolon = true, Key = "RunLinearProcess")]
        public bool ЗапуститьЛинейныйПроцесс(Объекты объекты)
        {
            return RunLinearCore(объекты);
        }

        /// <summary>
        /// Like its English counterpart, this throws for a blank prototype before the accessor is
        /// called.
        /// </summary>
        public bool ЗапуститьЛинейныйПроцесс(string прототип, bool показыватьДиалог = true)
        {
            return RunLinearCore(прототип, (ObjectAccessor)null, показыватьДиалог);
        }

        [Info(Language.RU, "Запустить линейный процесс (прототип, объект)", EndsWithSemicolon = true, Key = "RunLinearProcess")]
        public bool ЗапуститьЛинейныйПроцесс(string прототип, Объект объект, bool показыватьДиалог = true)
        {
            return RunLinearCore(прототип, объект, показыватьДиалог);
        }

        [Info(Language.RU, "Запустить линейный процесс (прототип, объекты)", EndsWithSemicolon = true, Key = "RunLinearProcess")]
        public bool ЗапуститьЛинейныйПроцесс(string прототип, Объекты объекты, bool показыватьДиалог = true)
        {
            return RunLinearCore(прототип, объекты, показыватьДиалог);
        }

        [Info(Language.RU, "Завершить", EndsWithSemicolon = true, Key = "Complete")]
        public void Завершить(string процесс, string состояние, string решение = null, Объекты объекты = null, string комментарий = null)
        {
            CompleteCore(процесс, состояние, решение, объекты, комментарий);
        }
        #endregion
    }
}
