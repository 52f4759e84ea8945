using System;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.Processes.Mail.Data;
using SelroLia.DOCs.Model.Processes.Objects.Interfaces;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.Processes.Mail
{
	/// <summary>
	/// Mail task for the macro-task scenario. It is accepted automatically and is always completed,
	/// never left open.
	/// </summary>
	public class MacroMailTask : ProcessMailTask, ISupportMacroTask
	{
		public MacroMailTask(ServerConnection connection) : base(connection)
		{
		}

		public MacroMailTask(
			DOCsAccount account,
			object taskData)
			: base(account, taskData)
		{
		}

		public override MailTaskAcceptType AcceptType
		{
			// The task is taken without any user action.
			get { return MailTaskAcceptType.Auto; }
		}

        protected override bool IsAlwaysCompleteTask
        {
            get
            {
                return true; // При сценарии "макрозадача" задача всегда должна быть завершена
            }
        }

        protected override bool UseComplexExit
		{
			get
			{
				return true; // Сценарий "рассылка писем" выполняется только для макрозадач
			}
		}

        /// <summary>Завершить макрозадачу.</summary>
        /// <param name="variableChanges">Изменения значений глобальных переменных процесса.</param>
        /// <param name="localVariableChanges">Изменения значений локальных переменных процедуры.</param>
		public bool Complete(
            ProcessVariableCollection variableChanges,
            ProcessVariableCollection localVariableChanges)
		{
			// Completes with an empty comment and no further arguments, so only the variable
			// changes are passed on.
			return Complete(String.Empty, null, variableChanges, localVariableChanges);
		}
	}
}
