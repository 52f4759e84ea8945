/*
 * Runs the child activities in Activities in order, each scheduled when the previous one
 * completes, and appends each result to a list kept in a per-run variable. Before ExecuteActivity
 * runs, the list is also placed in a thread-static field that ActivitiesResult returns. The final
 * action runs after the last child, or at once when Activities is empty.
 */
using System;
using System.Activities;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Markup;

using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities.Base
{
    /// <summary>
    /// Представляет базовую реализацию действия по последовательному выполнению работ.
    /// </summary>
    public abstract class SequenceResultActivityReturnBase : NativeActivity<object>
    {
        /// <summary>
        /// Position of the child expected to complete next; its default of 0 matches the first
        /// scheduled child.
        /// </summary>
        private readonly Variable<int> _lastIndexHint = new Variable<int>();
        private Collection<Activity<object>> _activities;
        /// <summary>
        /// Holds the run's result list across callbacks, which the thread-static field alone cannot
        /// do.
        /// </summary>
        private readonly Variable<List<object>> _activitiesResultVariable = new Variable<List<object>>();
        /// <summary>
        /// Thread-static, so each thread sees its own reference, which is reset from the variable
        /// before ExecuteActivity reads it.
        /// </summary>
        [ThreadStatic]
        private static List<object> _activitiesResult;

        /// <summary>
        /// Выполняет действие после последовательного выполнения всех работ.
        /// </summary>
        /// <param name="context">Контекст выполнения действия.</param>
        protected abstract void ExecuteActivity(NativeActivityContext context);

        /// <summary>
        /// Возвращает или устанавливает коллекцию работ, определённых в последовательности работ.
        /// </summary>
        [Browsable(false)]
        public Collection<Activity<object>> Activities
        {
            get => _activities ?? (_activities = new Collection<Activity<object>>());
            set => _activities = value;
        }

        protected List<object> ActivitiesResult => _activitiesResult;

        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            metadata.SetReturnChildrenCollection(Activities);

            metadata.AddImplementationVariable(_lastIndexHint);
            metadata.AddImplementationVariable(_activitiesResultVariable);

            base.CacheMetadata(metadata);
        }

        protected sealed override void Execute(NativeActivityContext context)
        {
            // The new list goes into both the thread-static field and the run's variable, so later
            // callbacks can recover it.
            _activitiesResult = new List<object>(Activities.Count);
            _activitiesResultVariable.Set(context, _activitiesResult);

            // With no children, ExecuteActivity runs at once and sees an empty list.
            if (_activities is null || Activities.Count == 0)
            {
                ExecuteActivity(context);
                return;
            }

            context.ScheduleActivity(Activities[0], InternalExecute);
        }

        private void InternalExecute(NativeActivityContext context, ActivityInstance completedInstance, object result)
        {
            int lastIndexHint = _lastIndexHint.Get(context);

            // Reloading from the variable makes the field on this callback's thread point at this
            // run's list rather than another run's list or null.
            _activitiesResult = _activitiesResultVariable.Get(context);
            _activitiesResult.Add(result);

            // If the hint is past the end or points at another activity, the completed child's
            // position is found by reference.
            if (lastIndexHint >= Activities.Count || !ReferenceEquals(Activities[lastIndexHint], completedInstance.Activity))
                lastIndexHint = Activities.IndexOf(completedInstance.Activity);

            int next = lastIndexHint + 1;
            // Example with two children: the first completes with hint 0, so next is 1 and the
            // second is scheduled; when it completes, next is 2, which equals Count, so
            // ExecuteActivity runs.
            if (next == Activities.Count)
            {
                ExecuteActivity(context);
                return;
            }

            _lastIndexHint.Set(context, next);
            context.ScheduleActivity(Activities[next], InternalExecute);
        }
    }
}
