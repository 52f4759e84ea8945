/*
 * A task's percent progress parameter that is either stored or, when the owning task has automatic
 * progress calculation on, derived from its subtasks. Reads and writes go through GetValue and
 * SetValue, and both look up the owning task through the owner parameter collection on every call.
 * In automatic mode, writes throw and IsReadOnly reports true. Derived progress is 1 for a
 * completed task and 0 for a cancelled one. Otherwise it is the rounded average of the
 * non-cancelled children's clamped progress.
 */
#region Using
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Tasks;
using SelroLia.DOCs.Model.Structure;
#endregion
namespace SelroLia.DOCs.Model.References.Tasks.Parameters {
	using Resources = SelroLia.DOCs.Resources;
    public sealed class ProgressParameter : PercentParameter {
        public ProgressParameter(ParameterCollection owner, ParameterInfo info) : base(owner, info) {
            
        }
        /// <summary>
        /// This stays consistent with SetValue, which throws in automatic mode, so callers can
        /// check before writing.
        /// </summary>
        public override bool IsReadOnly => base.IsReadOnly || IsAutoCalculate();
        public override double Value {
            get => (double)GetValue();
            set => SetValue(value);
        }
        protected override object GetValue() {
            if (IsAutoCalculate()) {                
                return GetProgressByChildrenProgress();
            }
            return base.GetValue();
        }

        protected override void SetValue(object value) {
            if (IsAutoCalculate()) {
                throw new InvalidOperationException(String.Format(Resources.Strings.Messages.ParameterIsReadOnly));
            }
            base.SetValue(value);
        }
#region Private Methods

        /// <summary>
        /// Returns null when the owner is not a ReferenceObjectParameters or its object is not a
        /// task, which turns automatic mode off.
        /// </summary>
        private TasksReferenceObject GetTasksReferenceObject() {
            var parameters = Owner as ReferenceObjectParameters;
            
            return parameters?.Object as TasksReferenceObject;
        }

        private bool IsAutoCalculate() {
            var taskReferenceObject = GetTasksReferenceObject();
            return taskReferenceObject != null && taskReferenceObject.IsAutoCalculateProgress();
        }
        
        private double GetProgressByChildrenProgress() {
            var currentTask = GetTasksReferenceObject();
            if (currentTask == null) {
                return 0;
            }
            if (currentTask.IsCompleted) {
                return 1;
            }
            if (currentTask.IsCancelled) {
                return 0;
            }
            
            // Only a task without a parent calls RecursiveLoad on its children before they are
            // read.
            if (currentTask.Parent == null) {
                currentTask.Children.RecursiveLoad(false, null);
            }
            
            List<TasksReferenceObject> validTasks = currentTask.Children.OfType<TasksReferenceObject>()
                .Where((ch) => !ch.IsCancelled)
                .ToList();
            // With no children, or only cancelled ones, the stored value is used instead.
            if (validTasks.Count == 0) {
                return (double)base.GetValue();
            }
            double progress = 0;            
            foreach (var child in validTasks) {                
                // A child in automatic mode computes its own value the same way, so the average
                // works through the whole subtree.
                double childProgress = child.Progress.Value;
                // Clamping keeps one bad child value from pushing the average outside 0..1.
                if (childProgress < 0) childProgress = 0;
                else if (childProgress > 1) childProgress = 1;
                progress += childProgress;
            }
            // For example, children at 0.5, 1 and 0.25 give 1.75 / 3 = 0.5833, which is returned
            // as 0.58.
            return Math.Round(progress / validTasks.Count, 2);
        }        
#endregion
    }
}
