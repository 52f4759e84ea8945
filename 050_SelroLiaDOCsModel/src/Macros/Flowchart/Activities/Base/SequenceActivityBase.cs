/*
 * Runs the child activities one after another in list order. Execute schedules the first child,
 * and each completion schedules the next until the last one finishes. The position is kept in the
 * implementation variable _lastIndexHint, so it lives in each running instance's context rather
 * than in a field.
 */
using System.Activities;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Markup;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities.Base
{
    /// <summary>
    /// Представляет базовую реализацию действия по последовательному выполнению работ.
    /// </summary>
    public abstract class SequenceActivityBase : NativeActivity
    {
        /// <summary>
        /// Both collections are created lazily by their properties, so a null field means the
        /// property was never read.
        /// </summary>
        private Collection<Activity> _activities;
        private Collection<Variable> _variables;
        private readonly Variable<int> _lastIndexHint;
        /// <summary>
        /// Created once so every ScheduleActivity call passes the same delegate.
        /// </summary>
        private readonly CompletionCallback OnChildComplete;

        public SequenceActivityBase()
        {
            _lastIndexHint = new Variable<int>();
            OnChildComplete = InternalExecute;
        }

        /// <summary>
        /// Возвращает или устанавливает коллекцию переменных, определённых в последовательности работ.
        /// </summary>
        [Browsable(false)]
        public Collection<Variable> Variables
        {
            get => _variables ?? (_variables = new Collection<Variable>());
            set => _variables = value;
        }

        /// <summary>
        /// Возвращает или устанавливает коллекцию работ, определённых в последовательности работ.
        /// </summary>
        [Browsable(false)]
        [DependsOn(nameof(Variables))]
        public Collection<Activity> Activities
        {
            get => _activities ?? (_activities = new Collection<Activity>());
            set => _activities = value;
        }

        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            metadata.SetChildrenCollection(Activities);
            metadata.SetVariablesCollection(Variables);

            // Registered as an implementation variable so child activities cannot see it.
            metadata.AddImplementationVariable(_lastIndexHint);

            base.CacheMetadata(metadata);
        }

        protected sealed override void Execute(NativeActivityContext context)
        {
            // With no children the activity completes at once.
            if (_activities is null || Activities.Count == 0) return;

            Activity activity = Activities[0];
            context.ScheduleActivity(activity, OnChildComplete);
        }

        private void InternalExecute(NativeActivityContext context, ActivityInstance completedInstance)
        {
            int lastIndexHint = _lastIndexHint.Get(context);
            // The hint is trusted only when it is in range and names the completed child;
            // otherwise IndexOf finds it. For [A, B, C] the hint starts at 0 and matches A, so B
            // is scheduled with hint 1 and C with hint 2. After C, next is 3, equal to the count,
            // so nothing more is scheduled.
            if (lastIndexHint >= Activities.Count || !ReferenceEquals(Activities[lastIndexHint], completedInstance.Activity))
                lastIndexHint = Activities.IndexOf(completedInstance.Activity);
            int next = lastIndexHint + 1;
            if (next == Activities.Count)
                return;

            _lastIndexHint.Set(context, next);
            Activity activity = Activities[next];
            context.ScheduleActivity(activity, OnChildComplete);
        }
    }
}
