/*
 * Adds the moment the executor accepted the task to the executor task-action macros. It is read
 * directly from ExecutorData, under an English and a Russian name.
 */
using System;

using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Processes.Events.Contexts;

namespace SelroLia.DOCs.Model.Macros.Processes
{
	public abstract class RegisterExecutorMacroProvider : ExecutorTaskActionMacroProvider
	{
		protected RegisterExecutorMacroProvider(EventContext context)
			: base(context)
		{
		}

		#region EN

		#region Properties

		[Info(Language.EN, Description = "Moment of task acceptance")]
		public DateTime AcceptingTime
		{
			get { return ExecutorData.AcceptingTime; }
		}

		#endregion

		#endregion

		#region RU

		#region Properties

		[Info(Language.RU, Key = "AcceptingTime", Description = "Момент принятия задания")]
		public DateTime МоментПринятияЗадания
		{
			// Reads through the English property, so both names always return the same value.
			get { return AcceptingTime; }
		}

		#endregion

		#endregion
	}
}
