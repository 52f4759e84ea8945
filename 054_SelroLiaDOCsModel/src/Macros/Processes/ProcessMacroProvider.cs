/*
 * Exposes process-level macro members to macro code that runs inside an event context: the current
 * process, the workflow author, and methods that raise errors or warnings. Each English member has
 * a Russian twin marked with the same Info Key. The twin either uses the same backing field or
 * makes the same RaiseException call, so both names act on the same data. Process and author
 * accessors are built by proxy factories on Context.Data, which get the wrapper's CreateInstance
 * factory and the context. A group of inherited members is hidden behind error-level Obsolete
 * attributes so macros of this type cannot use them.
 */
using System;

using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Macros.ObjectModel;
using SelroLia.DOCs.Model.Processes.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Processes
{
	/// <summary>
	/// Поставщик макропеременных процесса
	/// </summary>
	[TypeInfo(NoIndexBaseClasses = true)]
	public abstract class ProcessMacroProvider : MacroProvider
	{
		#region Ctor

		/// <summary>
		/// Only an EventContext is accepted, which is what the cast in the Context property below
		/// relies on.
		/// </summary>
		protected ProcessMacroProvider(EventContext context)
			: base(context)
		{
		}

		#endregion

		#region Context

		/// <summary>
		/// Hides the base Context to give it its event type. The cast would throw
		/// InvalidCastException if the base ever held a context of another type.
		/// </summary>
		public new EventContext Context
		{
			get { return (EventContext)base.Context; }
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Hands the wrapper factory and the current context to the data's proxy method. The cast
		/// to T assumes that method returns what createAccessor built.
		/// </summary>
		private T CreateProcess<T>(Func<References.Processes.ProcessReferenceObject, EventContext, T> createAccessor) where T : ProcessObjectAccessor
		{
			return (T)Context.Data.CreateProcessProxy(createAccessor, Context);
		}

		/// <summary>
		/// Same pattern as CreateProcess, but for the user who authored the workflow.
		/// </summary>
		private T CreateWorkflowAuthor<T>(Func<References.Users.User, EventContext, T> createAccessor) where T : UserObjectAccessor
		{
			return (T)Context.Data.CreateWorkflowAuthorProxy(createAccessor, Context);
		}

		#endregion

		#region EN

		#region Properties

		/// <summary>
		/// Shared by CurrentProcess and ТекущийПроцесс. It is typed as the common ObjectAccessor
		/// base so that either wrapper type fits in one field.
		/// </summary>
		private ObjectAccessor _currentProcess;

		[Info(Language.EN, Description = "Current process", AdditionalName = "Process")]
		public ProcessObj CurrentProcess
		{
			// The field is passed by reference to GetOrAddObj along with a factory delegate.
			// ProcessObj.CreateInstance is passed as a method group matching the (process
			// reference, context) signature.
			get { return GetOrAddObj(ref _currentProcess, () => CreateProcess(ProcessObj.CreateInstance)); }
		}

		/// <summary>
		/// Shared by WorkflowAuthor and АвторБизнесПроцесса, in the same way as _currentProcess.
		/// </summary>
		private ObjectAccessor _workflowAuthor;

		[Info(Language.EN, Description = "Workflow author")]
		public UserRefObj WorkflowAuthor
		{
			get { return GetOrAddObj(ref _workflowAuthor, () => CreateWorkflowAuthor(UserRefObj.CreateInstance)); }
		}

		#endregion

		#region Methods

		[Info(Language.EN, Description = "Raise error")]
		public void RaiseError(string message, string exceptionState = null)
		{
			// No execution date, warning flag false and no inner exception. Whether this throws or
			// only records the error is up to the context.
			Context.RaiseException(message, exceptionState, null, false, null);
		}

		[Info(Language.EN, Description = "Raise error (message, exception)")]
		public void RaiseError(string message, Exception exception, string exceptionState = null)
		{
			Context.RaiseException(message, exceptionState, null, false, exception);
		}

		[Info(Language.EN, Description = "Raise warning")]
		public void RaiseWarning(string message, string exceptionState = null, DateTime? executionDate = null)
		{
			// Differs from RaiseError only in passing true as the warning flag and forwarding the
			// optional execution date.
			Context.RaiseException(message, exceptionState, executionDate, true, null);
		}

		[Info(Language.EN, Description = "Raise warning (message, exception)")]
		public void RaiseWarning(string message, Exception exception, string exceptionState = null, DateTime? executionDate = null)
		{
			Context.RaiseException(message, exceptionState, executionDate, true, exception);
		}

		#endregion

		#endregion

		#region RU

		#region Properties

		[Info(Language.RU, Key = "CurrentProcess", Description = "Текущий процесс", AdditionalName = "Процесс")]
		public Процесс ТекущийПроцесс
		{
			// Uses the same _currentProcess field as CurrentProcess, so the English and Russian
			// names share the field rather than each keeping its own.
			get { return GetOrAddObj(ref _currentProcess, () => CreateProcess(Процесс.CreateInstance)); }
		}

		[Info(Language.RU, Key = "WorkflowAuthor", Description = "Автор бизнес-процесса")]
		public Пользователь АвторБизнесПроцесса
		{
			get { return GetOrAddObj(ref _workflowAuthor, () => CreateWorkflowAuthor(Пользователь.CreateInstance)); }
		}

		#endregion

		#region Methods

		[Info(Language.RU, Key = "RaiseError", Description = "Создать ошибку")]
		public void СоздатьОшибку(string сообщение, string состояниеИсключения = null)
		{
			// The Russian error and warning methods pass exactly the same argument pattern to
			// RaiseException as their English counterparts.
			Context.RaiseException(сообщение, состояниеИсключения, null, false, null);
		}

		[Info(Language.RU, Key = "RaiseError", Description = "Создать ошибку (сообщение, исключение)")]
		public void СоздатьОшибку(string сообщение, Exception исключение, string состояниеИсключения = null)
		{
			Context.RaiseException(сообщение, состояниеИсключения, null, false, исключение);
		}

		[Info(Language.RU, Key = "RaiseWarning", Description = "Создать предупреждение")]
		public void СоздатьПредупреждение(string сообщение, string состояниеИсключения = null, DateTime? датаВыполнения = null)
		{
			Context.RaiseException(сообщение, состояниеИсключения, датаВыполнения, true, null);
		}

		[Info(Language.RU, Key = "RaiseWarning", Description = "Создать предупреждение (сообщение, исключение)")]
		public void СоздатьПредупреждение(string сообщение, Exception исключение, string состояниеИсключения = null, DateTime? датаВыполнения = null)
		{
			Context.RaiseException(сообщение, состояниеИсключения, датаВыполнения, true, исключение);
		}

		#endregion

		#endregion

		#region Неподдерживаемые свойства

		/// <summary>
		/// Свойство не может быть использовано в текущем типе
		/// </summary>
		[Obsolete("CurrentHierarchyLink property can't be used in current type", true)]
		public new HierarchyLink CurrentHierarchyLink
		{
			// The true argument to Obsolete turns any reference to this member in source into a
			// build error. The getter still forwards to the base member.
			get { return base.CurrentHierarchyLink; }
		}

		/// <summary>
		/// Свойство не может быть использовано в текущем типе
		/// </summary>
		[Obsolete("FilterVariable property can't be used in current type", true)]
		public new VariableAccessor FilterVariable
		{
			get { return base.FilterVariable; }
		}

		/// <summary>
		/// Свойство не может быть использовано в текущем типе
		/// </summary>
		[Obsolete("ChangedParameter property can't be used in current type", true)]
		public new string ChangedParameter
		{
			get { return base.ChangedParameter; }
		}

		/// <summary>
		/// Свойство не может быть использовано в текущем типе
		/// </summary>
		[Obsolete("ChangedLink property can't be used in current type", true)]
		public new string ChangedLink
		{
			get { return base.ChangedLink; }
		}

		/// <summary>
		/// Свойство не может быть использовано в текущем типе
		/// </summary>
		[Obsolete("Свойство ТекущееПодключение не может быть использовано в текущем типе", true)]
		public new Подключение ТекущееПодключение
		{
			// The Russian-named inherited members need their own hiding because they are separate
			// members from the English ones.
			get { return base.ТекущееПодключение; }
		}

		/// <summary>
		/// Свойство не может быть использовано в текущем типе
		/// </summary>
		[Obsolete("Свойство ПеременнаяФильтра не может быть использовано в текущем типе", true)]
		public new VariableAccessor ПеременнаяФильтра
		{
			get { return base.ПеременнаяФильтра; }
		}

		/// <summary>
		/// Свойство не может быть использовано в текущем типе
		/// </summary>
		[Obsolete("Свойство ИзмененныйПараметр не может быть использовано в текущем типе", true)]
		public new string ИзмененныйПараметр
		{
			get { return base.ИзмененныйПараметр; }
		}

		/// <summary>
		/// Свойство не может быть использовано в текущем типе
		/// </summary>
		[Obsolete("Свойство ИзмененнаяСвязь не может быть использовано в текущем типе", true)]
		public new string ИзмененнаяСвязь
		{
			get { return base.ИзмененнаяСвязь; }
		}

		#endregion
	}
}
