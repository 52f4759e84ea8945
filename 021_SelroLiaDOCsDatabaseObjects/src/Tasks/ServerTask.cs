/*
 * Base for unstarted tasks that carry a parameter object, a process-wide unique marker, and the
 * set of markers of the tasks folded into them. Every constructor passes the action to Task and
 * then calls the virtual SetTaskParams. Subclasses override SetTaskParams to check the parameter
 * type before the base assigns the marker. Rating and Database are stored in the parameter object,
 * not in the task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Common.Collections;

namespace SelroLia.DOCs.DatabaseObjects.Tasks
{
    public abstract class ServerTask : Task, IServerTask
    {
        protected long _taskMarker;
        /// <summary>
        /// Shared by all ServerTask subclasses; Interlocked.Increment returns the new value, so the
        /// first task gets marker 2.
        /// </summary>
        private static long _marker = 1;

        public abstract bool CanBeReplacedBy(IServerTask other);
        public abstract bool CanBeMergedWith(IServerTask other);

        /// <summary>
        /// Уникальное целочисленное значение маркера задачи
        /// </summary>
        public virtual long TaskMarker
        {
            get { return _taskMarker; }
        }

        /// <summary>
        /// Assigned only by SetTaskParams.
        /// </summary>
        public virtual ServerTaskParams TaskParams { get; private set; }

        /// <summary>
        /// Маркеры задач, объединенных в текущую
        /// </summary>
        public virtual ConcurrentHashSet<long> TaskMarkers { get; } = new ConcurrentHashSet<long>();

        public virtual bool CanExecute => true;
        /// <summary>
        /// Writes go to the parameter object, so a rating set on the task, as the merge code does,
        /// is seen by anything that holds the same parameters.
        /// </summary>
        public virtual int Rating
        {
            get { return TaskParams.Rating; }
            set { TaskParams.Rating = value; }
        }
        public virtual DatabaseGateway? Database
        {
            get { return TaskParams.Database; }
            set { TaskParams.Database = value; }
        }


        protected virtual void SetTaskParams(ServerTaskParams taskParams)
        {
            // The TaskMarkers initializer has already run before any constructor body, so the set
            // exists here. The null check comes before the increment, so rejected parameters take
            // no marker.
            TaskParams = taskParams ?? throw new ArgumentNullException(nameof(taskParams));
            _taskMarker = Interlocked.Increment(ref _marker);
            // A new task's marker set starts with its own marker; merging unions these sets.
            TaskMarkers.Add(TaskMarker);
        }

        /// <summary>
        /// Like Task's own constructors, these create an unstarted task that runs only after Start
        /// or RunSynchronously.
        /// </summary>
        public ServerTask(ServerTaskParams taskParams, Action action) : base(action)
        {
            SetTaskParams(taskParams);
        }

        public ServerTask(ServerTaskParams taskParams, Action<object?> action, object? state) : base(action, state)
        {
            SetTaskParams(taskParams);
        }

        public ServerTask(ServerTaskParams taskParams, Action action, TaskCreationOptions creationOptions) : base(action, creationOptions)
        {
            SetTaskParams(taskParams);
        }

        public ServerTask(ServerTaskParams taskParams, Action action, CancellationToken cancellationToken) : base(action, cancellationToken)
        {
            SetTaskParams(taskParams);
        }

        public ServerTask(ServerTaskParams taskParams, Action<object?> action, object? state, TaskCreationOptions creationOptions) : base(action, state, creationOptions)
        {
            SetTaskParams(taskParams);
        }

        public ServerTask(ServerTaskParams taskParams, Action<object?> action, object? state, CancellationToken cancellationToken) : base(action, state, cancellationToken)
        {
            SetTaskParams(taskParams);
        }

        public ServerTask(ServerTaskParams taskParams, Action action, CancellationToken cancellationToken, TaskCreationOptions creationOptions) : base(action, cancellationToken, creationOptions)
        {
            SetTaskParams(taskParams);
        }

        public ServerTask(ServerTaskParams taskParams, Action<object?> action, object? state, CancellationToken cancellationToken, TaskCreationOptions creationOptions) : base(action, state, cancellationToken, creationOptions)
        {
            SetTaskParams(taskParams);
        }

        void IServerTask.RunSynchronously()
        {
            RunSynchronously();
        }
    }
}
