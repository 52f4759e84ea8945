/*
 * User state action that adds planned end times. On finish, it marks every executor who never
 * recorded a solution end time as rejected. GetExecutors turns the executor rows into the distinct
 * users behind them.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.References.ProcessActions
{
    public class UserStateProcessActionReferenceObject : StateProcessActionReferenceObject, IDurationStateProcessAction
    {

        public class FieldKeys
        {
            public static readonly Guid PlanEndTime = new Guid("35c1e484-2df5-4aea-b721-759abe87b85e");
            public static readonly Guid PlanEndTimeInProcess = new Guid("8f82b094-bd8b-4748-ab51-1999c1bf0eac");
        }

        internal UserStateProcessActionReferenceObject(ProcessActionsReference reference) : base(reference) { }

        public DateTimeParameter PlanEndTime
        {
            get { return (DateTimeParameter)this[FieldKeys.PlanEndTime]; }
        }

        public DateTimeParameter PlanEndTimeInProcess
        {
            get { return (DateTimeParameter)this[FieldKeys.PlanEndTimeInProcess]; }
        }

        public User[] GetExecutors()
        {
            // Null users and the evretro are excluded, and a user appearing in several
            // executor rows is listed once.
            return Executors.Select(e => e.StorageUser).Distinct().Where(e => e != null && e.Guid != User.EvreTro).ToArray();
        }

        /// <summary>
        /// Base finishing runs first. Then each executor with an empty SolutionEndTime is rejected,
        /// and executors that have a time are left as they are.
        /// </summary>
        protected override void OnFinishAction()
        {
            base.OnFinishAction();
            foreach (ExecutorReferenceObject executor in Executors)
            {
                if (executor.SolutionEndTime.IsEmpty)
                    Reject(executor);
            }
        }

        private static void Reject(ExecutorReferenceObject executor)
        {
            // Begin, set and end edits for each executor, so each rejection is saved separately.
            // The ref call may swap the local executor for the one being edited.
            ReferenceObjectExtensions.TryActualBeginChanges(ref executor, null);
            executor.IsRejected.Value = true;
            executor.EndChanges();
        }
    }
}
