/*
 * Macro provider for replanning within a state. It exposes the new mail task and the new
 * assignment from ReplanContextData, plus a ShowDialog flag that macros can read and write. The
 * task and assignment wrappers are built on first read through GetOrAddObj. Each backing field is
 * shared by the English and Russian properties. The constructor rejects a context whose Data is
 * not of the replan type.
 */
using System;

using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;

namespace SelroLia.DOCs.Model.Macros.Processes
{
	public abstract class ReplanMacroProvider : StateMacroProvider
	{
		protected ReplanMacroProvider(EventContext context)
			: base(context)
		{
			if (Data == null)
				throw new InvalidOperationException("Invalid context data type");
		}

		public new ReplanContextData Data
		{
			get { return GetData<ReplanContextData>(); }
		}

		private T CreateMailTask<T>(Func<Model.Processes.Mail.ProcessMailTask, MacroContext, T> creator)
		{
			// Wraps Data.NewMailTask with the supplied factory and the current context. This runs
			// only when GetOrAddObj asks for a new object.
			return creator(Data.NewMailTask, Context);
		}

		private T CreateAssignment<T>(Func<References.ReferenceObject, MacroContext, T> creator)
		{
			// Same as CreateMailTask, but for Data.NewAssignment.
			return creator(Data.NewAssignment, Context);
		}

		#region Properties

		/// <summary>
		/// Declared as MailTaskAccessor so both MailTaskObj and Задание can share it.
		/// </summary>
		private MailTaskAccessor _mailTask;
		private ObjectAccessor _assignment;

		[Info(Language.EN)]
		public MailTaskObj MailTask
		{
			get { return GetOrAddObj(ref _mailTask, () => CreateMailTask(MailTaskObj.CreateInstance)); }
		}

		[Info(Language.EN)]
		public RefObj Assignment
		{
			get { return GetOrAddObj(ref _assignment, () => CreateAssignment(RefObj.CreateInstance)); }
		}

		[Info(Language.EN, Description = "Show dialog")]
		public bool ShowDialog
		{
			get { return Data.ShowDialog; }
			// Writes straight into the context data, so the value lives there and not in the
			// provider.
			set { Data.ShowDialog = value; }
		}

		#endregion

		#region RU

		#region Properties

		[Info(Language.RU, Key = "MailTask")]
		public Задание Задание
		{
			// Uses the same _mailTask field as MailTask, as does Поручение with _assignment.
			get { return GetOrAddObj(ref _mailTask, () => CreateMailTask(Задание.CreateInstance)); }
		}

		[Info(Language.RU, Key = "Assignment")]
		public Объект Поручение
		{
			get { return GetOrAddObj(ref _assignment, () => CreateAssignment(Объект.CreateInstance)); }
		}

		[Info(Language.RU, Key = "ShowDialog", Description = "Показать диалог")]
		public bool ПоказатьДиалог
		{
			get { return Data.ShowDialog; }
			// Reads and writes the same Data.ShowDialog as the English property.
			set { Data.ShowDialog = value; }
		}

		#endregion

		#endregion
	}
}
