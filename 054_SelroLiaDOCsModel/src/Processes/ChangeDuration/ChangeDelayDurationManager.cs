/*
 * Changes the wait time of a delay state (a DelayOfObject or DelayToObject state) by overriding
 * the hooks of ChangeDurationManager. It picks out a server task whose action is a
 * RaiseEventTaskAction carrying ExitStateContextData for the given process, active action and
 * state. It then moves that task's trigger to the new time and saves the task. Each check and
 * update has a blocking and an async form that behave the same way.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Model.Notification.ServerTasks;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Processes;

namespace SelroLia.DOCs.Model.Processes.ChangeDuration
{
    internal sealed class ChangeDelayDurationManager : ChangeDurationManager
    {
        public ChangeDelayDurationManager( ActiveActionReferenceObject activeAction )
            : base( activeAction ) { }

        public ChangeDelayDurationManager( ProcessReferenceObject process, ActiveActionReferenceObject activeAction )
            : base( process, activeAction ) { }

        #region Overrides

        public override string Description => Processes.Resources.Strings.Texts.ChangeDelayDurationText;


        protected override Type GetDataType( )
        {
            // FindAction here never reads dataType, so no data type is supplied.
            return null;
        }

        protected override bool FindAction( ProcessesTaskAction taskAction, Guid processGuid, Guid stateGuid, Guid activeActionGuid, Type dataType )
        {
            // All of these must hold: the action raises an event, the process and active action
            // match, and the event data is exit-state data. Any other action gives false.
            if ( taskAction is RaiseEventTaskAction raiseEventTaskAction &&
                 raiseEventTaskAction.Data.ProcessGuid == processGuid &&
                 raiseEventTaskAction.Data.ActiveActionGuid == activeActionGuid &&
                 raiseEventTaskAction.Data is ExitStateContextData data )
            {
                return data.StateGuid == stateGuid;
            }
            return false;
        }

        protected override bool Validate( ProcedureReferenceObject procedure, Guid stateGuid )
        {
            StateObject state = procedure.FindState( stateGuid );

            // A state that is not found is null, and null fails both type tests, so it gives
            // false.
            return state is DelayOfObject || state is DelayToObject;
        }

        protected override async ValueTask<bool> ValidateAsync( ProcedureReferenceObject procedure, Guid stateGuid, CancellationToken token )
        {
            StateObject state = await procedure.FindStateAsync( stateGuid, token ).ConfigureAwait( false );

            return state is DelayOfObject || state is DelayToObject;
        }

        protected override bool Update( ServerTask[] serverTasks, DateTime? duration, Type dataType, Guid processGuid, Guid activeActionGuid )
        {
            // Only the first task is changed, so the array must hold at least one task.
            ServerTask serverTask = serverTasks[0];
            if ( serverTask.Trigger is ProcessesTaskTrigger trigger )
                trigger.WaitUntil = duration ?? DateTime.MinValue;
            serverTask.Save( );
            return true;
        }

        protected override async Task<bool> UpdateAsync( ServerTask[] serverTasks, DateTime? duration, Type dataType, Guid processGuid, Guid activeActionGuid, CancellationToken token )
        {
            ServerTask serverTask = serverTasks[0];
            if ( serverTask.Trigger is ProcessesTaskTrigger trigger )
                trigger.WaitUntil = duration ?? DateTime.MinValue;
            // Same steps as Update, with the save awaited and the token passed on.
            await serverTask.SaveAsync( token ).ConfigureAwait( false );
            return true;
        }     
        #endregion
    }
}
