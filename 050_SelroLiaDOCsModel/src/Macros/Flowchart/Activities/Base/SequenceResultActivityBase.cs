/*
 * Runs the child activities in Activities one after another and collects each child's result into
 * a per-run list. Execute schedules only the first child, and InternalExecute schedules each
 * following child as the previous one completes. After the last child, or at once when there are
 * none, the abstract ExecuteActivity runs with that list exposed through ActivitiesResult.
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
    public abstract class SequenceResultActivityBase : NativeActivity
    {
        private Collection<Activity<object>> _activities;
        /// <summary>
        /// Per-run workflow variable holding the position of the child expected to complete next;
        /// its default of 0 matches the first scheduled child.
        /// </summary>
        private readonly Variable<int> _lastIndexHint;
        /// <summary>
        /// Per-run workflow variable holding the result list, so separate runs of the same
        /// definition keep separate lists.
        /// </summary>
        private readonly Variable<List<object>> _results;
        /// <summary>
        /// This field is shared by every run of this definition, so RunExecuteActivity sets and
        /// reads it only while holding _resultLock.
        /// </summary>
        private readonly object _resultLock = new object();
        private List<object> _activitiesResult;

        /// <summary>
        /// Выполняет действие после последовательного выполнения всех работ.
        /// </summary>
        /// <param name="context">Контекст выполнения действия.</param>
        protected abstract void ExecuteActivity(NativeActivityContext context);

        public SequenceResultActivityBase()
        {
            _lastIndexHint = new Variable<int>();
            _results = new Variable<List<object>>();
        }

        /// <summary>
        /// Возвращает или устанавливает коллекцию работ, определённых в последовательности работ.
        /// </summary>
        [Browsable(false)]
        public Collection<Activity<object>> Activities
        {
            get => _activities ?? (_activities = new Collection<Activity<object>>());
            set => _activities = value;
        }

        /// <summary>
        /// Meaningful only during ExecuteActivity, where it holds the current run's list with one
        /// entry per completed child, in order.
        /// </summary>
        protected List<object> ActivitiesResult => _activitiesResult;

        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            metadata.SetReturnChildrenCollection(Activities);

            // Both variables are declared here so the runtime allocates them for each activity
            // instance before Get and Set are used.
            metadata.AddImplementationVariable(_lastIndexHint);
            metadata.AddImplementationVariable(_results);

            base.CacheMetadata(metadata);
        }

        protected sealed override void Execute(NativeActivityContext context)
        {
            // A fresh list for each execution keeps results from earlier runs out of this one.
            _results.Set(context, new List<object>(Activities.Count));

            if (_activities is null || Activities.Count == 0)
            {
                RunExecuteActivity(context);
                return;
            }

            // Only the first child is scheduled here; InternalExecute chains the rest.
            context.ScheduleActivity(Activities[0], InternalExecute);
        }

        private void RunExecuteActivity(NativeActivityContext context)
        {
            // The lock keeps another run from replacing _activitiesResult between this assignment
            // and ExecuteActivity reading it.
            lock (_resultLock)
            {
                _activitiesResult = _results.Get(context);
                ExecuteActivity(context);
            }
        }

        private void InternalExecute(NativeActivityContext context, ActivityInstance completedInstance, object result)
        {
            int lastIndexHint = _lastIndexHint.Get(context);

            _results.Get(context).Add(result);

            // The hint normally points at the completed child; if it is past the end or points at
            // another activity, the child's position is looked up by reference instead.
            if (lastIndexHint >= Activities.Count || !ReferenceEquals(Activities[lastIndexHint], completedInstance.Activity))
                lastIndexHint = Activities.IndexOf(completedInstance.Activity);

            // Example with children A, B, C: A completes with hint 0, so next is 1 and B is
            // scheduled; after C completes with hint 2, next is 3, which equals Count, so the
            // final action runs.
            int next = lastIndexHint + 1;
            if (next == Activities.Count)
            {
                RunExecuteActivity(context);
                return;
            }

            _lastIndexHint.Set(context, next);
            context.ScheduleActivity(Activities[next], InternalExecute);
        }
    }
}
