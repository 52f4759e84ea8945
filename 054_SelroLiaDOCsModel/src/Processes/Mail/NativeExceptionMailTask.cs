using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Objects.Interfaces;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References.Procedures;

#if !WEBCLIENT
using SelroLia.DOCs.Model.Processes.Client.TaskProcessors;
#endif

namespace SelroLia.DOCs.Model.Processes.Mail
{
	public class NativeExceptionMailTask
        : ExceptionMailTask
            , ISupportTerminateExceptionTask
            , ISupportRetryWithDecisionExceptionTask
            , ISupportIgnoreWithDecisionExceptionTask
	{
		public NativeExceptionMailTask(ServerConnection connection)
			: base(connection)
		{
		}

		public NativeExceptionMailTask(
			DOCsAccount account,
			object taskData)
			: base(account, taskData)
		{
		}
        
		public virtual bool Complete(ExceptionObject.ExitCodes exitCode)
		{
			return Complete(exitCode, (Guid[])null);
		}

		public bool Complete(ExceptionObject.ExitCodes exitCode, String comment)
		{
			return Complete(exitCode, null, null, comment, null, null);
		}
		
		public virtual bool Complete(ExceptionObject.ExitCodes exitCode, Guid[] solutions)
		{
			return Complete(exitCode, solutions, null, String.Empty, null, null);
		}

		public virtual bool Complete(
			ExceptionObject.ExitCodes exitCode,
			Guid[] solutions,
			List<ObjectInfo> nextObjects,
			String comment,
			ProcessVariableCollection variableChanges,
			ProcessVariableCollection localVariableChanges)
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

			var user = Account.Owner;
			var commentsInfo = CommentInfo.Make(user, comment, true);
			
			return exception.Exit(
				activeAction,
				(int)exitCode,
				solutions ?? Array.Empty<Guid>(),
				nextObjects,
				null,
				user,
				commentsInfo,
				null,
				variableChanges,
				localVariableChanges);
		}

        public bool Terminate(string comment = null)
        {
            return Complete(
                ExceptionObject.ExitCodes.Abort, comment);
        }

        public bool Retry(ProcessTaskDecisionData solutionData)
        {
            OnComplete(solutionData);
            return Complete(
                ExceptionObject.ExitCodes.Retry, null, solutionData.Objects?.ToList(),
                solutionData.Comment, solutionData.VariableChanges, solutionData.LocalVariableChanges);
        }

        public bool Ignore(ProcessTaskDecisionData solutionData)
        {
            OnComplete(solutionData);
            return Complete(
                ExceptionObject.ExitCodes.Ignore, solutionData.Solutions, solutionData.Objects?.ToList(),
                solutionData.Comment, solutionData.VariableChanges, solutionData.LocalVariableChanges);
        }
	}
}
