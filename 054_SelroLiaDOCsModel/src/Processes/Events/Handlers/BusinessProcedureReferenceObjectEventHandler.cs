/*
 * Handles the create-process event for business procedure objects. It loads the procedure, checks
 * the context data, generates a process and starts it with run data taken from the context.
 * Exceptions during this work are routed through ExceptionTrapping, which sends
 * workflow-initiation failures back to the caller. For other create contexts it hands base
 * handling a context rebuilt around the parent active action.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Processes;

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
	sealed internal class BusinessProcedureReferenceObjectEventHandler : ProcessSystemEventHandlerProviderItem
	{
		private const string _createProcessEventHandlerName = "Business procedure \"CreateProcess\" event handler";

		protected override void RegisterDelegates()
		{
			Register			<CreateProcessContext,				EventContextData	>(CreateProcess,				_createProcessEventHandlerName,						ProceduresClasses.Procedure						);
		}

		public void CreateProcess(CreateProcessContext context, EventContextData data)
		{
			var procedure = context.Procedure ?? throw new ArgumentException("Procedure");

			procedure.Load(false);

			// Invalid data cancels the event before any process is generated.
			if (!context.ValidateData())
			{
				context.Canceled = true;

				return;
			}

			var parentProcessActionGuid = Guid.Empty;

			ProcessVariableCollection localVariables = null;
			TaskComment[] comments = null;

			// Only workflow initiation supplies a parent action, local variables and comments.
			// Other contexts keep Guid.Empty and nulls.
			if (context is InitiateWorkflowContext initiateWorkflowContext)
			{
				parentProcessActionGuid = initiateWorkflowContext.ParentProcessActionGuid;

				localVariables = initiateWorkflowContext.LocalVariables;

				comments = initiateWorkflowContext.Comments;
			}

			var process = procedure.GenerateProcess(context);

			using (var contextData = new RunProcessContextData(process, context.ObjectsRoutingTable)
			{
				ParentProcessActionGuid = parentProcessActionGuid,

				LocalVariables = localVariables,

				Comments = comments
			})
			{
				// If the process fails to start, the event is canceled and the generated process
				// is deleted before throwing.
				if (!process.Start(contextData))
				{
					context.Canceled = true;

					process.Delete();

					throw new InvalidOperationException("process.Start");
				}
			}
		}

		public override bool ExceptionTrapping(MacroContext someContext, Exception exception)
		{
			if (!(someContext is CreateProcessContext context))
			{
				base.ExceptionTrapping(someContext, exception);

				return true;
			}

			// Failures during workflow initiation are not trapped. They are wrapped and thrown.
			if (context is InitiateWorkflowContext)
			{
				throw new InvalidOperationException("context is "  + nameof(InitiateWorkflowContext), exception);
			}

			try
			{
				var parentActiveAction = context?.ParentActiveAction;

				if (!(parentActiveAction is null))
				{
					// The context becomes an EventContext built from the first transition routing
					// object and the parent action's state. If building it fails, null is passed
					// to base and the inner exception is registered.
					someContext = new EventContext(context.Procedure, new ProcessInitiationContextData(context.ObjectsRoutingTable.OfType<TransitionRoutingTableObject>().FirstOrDefault().Value, parentActiveAction.TryGetState(), parentActiveAction));
				}
			}
			catch(Exception inner)
			{
				someContext = null;

				ExceptionManager.RegisterException(inner);
			}
			finally
			{
				base.ExceptionTrapping(someContext, exception);
			}

			// Outside the server side, the original exception is rethrown after base handling.
			if (!DynamicMacro.ExecutionPlace.IsOnServerSide())
			{
				throw exception;
			}

			return true;
		}
	}
}
