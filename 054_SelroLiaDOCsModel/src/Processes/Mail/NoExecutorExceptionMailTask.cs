using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.Processes.Mail.Data;
using SelroLia.DOCs.Model.Processes.Mail.Extensions;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Objects.Interfaces;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References.Procedures;

#if !WEBCLIENT
using SelroLia.DOCs.Model.Processes.Client.TaskProcessors;
#endif

namespace SelroLia.DOCs.Model.Processes.Mail
{
	public class NoExecutorExceptionMailTask
        : ExceptionMailTask
            , ISupportTerminateExceptionTask
            , ISupportCompleteWithDecisionExceptionTask
            , ISupportReplanExceptionMailTask
	{
		public enum ExitCodeType
		{
			/// <summary>Аварийное завершение выполнения процесса.</summary>
			Terminate,

			/// <summary>Продолжить выполнение процедуры так, как она определена в процессе.</summary>
			Complete,

			/// <summary>Перепланировать выбранный режим выполнения и продолжить выполнение процедуры.</summary>
			Replan
		}

		public NoExecutorExceptionMailTask(ServerConnection connection)
			: base(connection)
		{
		}

		public NoExecutorExceptionMailTask(
			DOCsAccount account,
			object taskData)
			: base(account, taskData)
		{
		}
        
		public virtual bool Complete(ExitCodeType exitCode)
		{
			return Complete(exitCode, (Guid[])null);
		}

		public bool Complete(ExitCodeType exitCode, String comment)
		{
			return Complete(exitCode, null, comment, null, null, null);
		}
		
		public virtual bool Complete(ExitCodeType exitCode, Guid[] solutions)
		{
			return Complete(exitCode, solutions, String.Empty, null, null);
		}

		public virtual bool Complete(ExitCodeType exitCode, Guid[] solutions, String comment,
			ProcessVariableCollection variableChanges, ProcessVariableCollection localVariableChanges)
		{
			return Complete(exitCode, solutions, comment,
				null, variableChanges, localVariableChanges);
		}
        
        public bool Complete(ExitCodeType exitCode,
            ProcessMailTaskData taskData,
            ProcessVariableCollection variableChanges, ProcessVariableCollection localVariableChanges)
        {
	        if (exitCode != ExitCodeType.Replan)
	        {
                throw new InvalidOperationException(exitCode.EnumToString());
	        }

	        if (taskData == null)
	        {
		        throw new ArgumentNullException(nameof(taskData));
	        }

	        return Complete(exitCode, null, String.Empty, taskData,
		        variableChanges, localVariableChanges);
        }

        public bool Complete(ExitCodeType exitCode, Guid[] solutions, String comment,
            ProcessMailTaskData taskData,
            ProcessVariableCollection variableChanges, ProcessVariableCollection localVariableChanges)
		{
			if (!base.Complete(comment, null))
			{
				return false;
			}
            
			var activeAction = Data.ActiveAction;
            
			if (activeAction == null)
			{
				return false;
			}
            
			ExceptionObject exception = Data.State as ExceptionObject;

			if (exception == null)
			{
				return false;
			}

			List<NextUserInfo> nextUsers = Data.IsSetNextUser ? Data.NextUsers : null;
			string taskXml = Account.Connection.GetExtendedDataString(taskData); 
			var user = Account.Owner;
			var commentsInfo = CommentInfo.Make(user, comment, true);

			return exception.Exit(
				activeAction,
				(int)exitCode,
				solutions ?? Array.Empty<Guid>(),
				Data.NextObjects,
				nextUsers,
				user,
				commentsInfo,
				taskXml,
				variableChanges,
				localVariableChanges);
		}
        
        #region ISupportTerminateExceptionTask

	    public bool Terminate(string comment = null)
	    {
		    return Complete(ExitCodeType.Terminate, comment);
	    }

        #endregion

        #region ISupportCompleteWithDecisionExceptionTask

        public bool Complete(ProcessTaskDecisionData solutionData)
        {
            OnComplete(solutionData);
            return Complete(ExitCodeType.Complete, solutionData.Solutions,
                solutionData.Comment, solutionData.VariableChanges, solutionData.LocalVariableChanges);
        }

        #endregion

        #region ISupportReplanExceptionMailTask

        public bool Replan(ProcessMailTask newMailTask, 
            ProcessTaskDecisionData solutionData = null)
        {
	        var newMailTaskData = OnReplan(newMailTask);
            return Complete(ExitCodeType.Replan, newMailTaskData,
                solutionData?.VariableChanges, solutionData?.LocalVariableChanges);
        }

        #endregion
    }
}
