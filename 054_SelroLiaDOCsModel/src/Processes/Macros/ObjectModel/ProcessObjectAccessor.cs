/*
 * Exposes a process to macro code as an object bound to an event context, with English and Russian
 * member names. The factories return null for a null process, otherwise use the instance the
 * context returns for that object, creating one only when it returns null. Name and Terminate act
 * on the context's process, not on the wrapped reference object. ProcessObj adds casts to and from
 * RefObj.
 */
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Processes.Events.Contexts;

namespace SelroLia.DOCs.Model.Processes.Macros.ObjectModel
{
	public class ProcessObjectAccessor : ObjectAccessor
	{
		/// <summary>
		/// Passes a null hierarchy link, matching the null link used for the context lookup in
		/// CreateInstance.
		/// </summary>
		protected ProcessObjectAccessor(ProcessReferenceObject @object, EventContext context) :
            base(@object,
                 context,
                 (ComplexHierarchyLink)null)
        {
        }

        protected ProcessObjectAccessor(ObjectAccessor source) : base(source)
        {
        }

        protected internal new EventContext Context
        {
            // The as cast makes this null when the base context is of another type.
            get { return base.Context as EventContext; }
        }

        public delegate T CreateProcessObjectInstanceDelegate<T>(ProcessReferenceObject @object, EventContext context) where T : ProcessObjectAccessor;

        public static ProcessObjectAccessor CreateInstance(ProcessReferenceObject @object, EventContext context)
        {
            if (@object == null)
            {
                return null;
            }

            return context.GetObjectFromContext<ProcessObjectAccessor>(@object, (ComplexHierarchyLink)null) ??
                   new ProcessObjectAccessor(@object, context);
        }

        [Info(Language.EN)]
        public string Name
        {
            get { return (string)Context.Data.Process.Name; }
        }

		[Info(Language.EN)]
        public bool Terminate()
        {
            // Passes null as the only argument and hands the returned flag straight back to the
            // macro.
            return Context.Data.Process.Terminate(null);
        }

        /// <summary>
        /// Russian aliases forward to the English members; Key names the English counterpart.
        /// </summary>
        [Info(Language.RU, Key = "Name")]
        public string Наименование
        {
            get { return this.Name; }
        }

        [Info(Language.RU, "Прерывает работу процесса", Key = "Terminate")]
        public bool Прервать()
        {
            return this.Terminate();
        }
	}

    [TypeInfo(Language.EN, "Process object")]
    public class ProcessObj : ProcessObjectAccessor
    {
        private ProcessObj(ProcessReferenceObject @object, EventContext context) : base(@object, context)
        {
        }

        private ProcessObj(ObjectAccessor source) : base(source)
        {
        }

        /// <summary>
        /// Hides the base factory so callers get ProcessObj, and asks the context for a ProcessObj
        /// rather than a base accessor.
        /// </summary>
        public new static ProcessObj CreateInstance(ProcessReferenceObject @object, EventContext context)
        {
            if (@object == null)
            {
                return null;
            }

            return context.GetObjectFromContext<ProcessObj>(@object, (ComplexHierarchyLink)null) ??
                   new ProcessObj(@object, context);
        }

        /// <summary>
        /// Used by the RefObj cast to wrap an existing accessor, again preferring the context's
        /// instance.
        /// </summary>
        private static ProcessObj CreateInstance(ObjectAccessor source, MacroContext context)
        {
            return context.GetObjectFromContext<ProcessObj>(source) ??
                   new ProcessObj(source);
        }

        public static explicit operator ProcessObj(RefObj @object)
        {
            // Null gives null; the predicate accepts only objects that are ProcessReferenceObject.
            return @object?.CastTo<ProcessObj>(obj => obj is ProcessReferenceObject, CreateInstance);
        }

        public static implicit operator RefObj(ProcessObj @object)
        {
            return @object?.CastFrom<RefObj>(RefObj.CreateInstance);
        }
    }
}
