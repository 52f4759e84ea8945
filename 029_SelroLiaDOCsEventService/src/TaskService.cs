/*
 * Base class for background services. Start runs the subclass's WorkerThread on a pool thread
 * after setting the thread culture. Stop only forwards to StopWorkerThread, so a subclass must
 * make its own loop return.
 */
using System.Threading;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Macros;

namespace SelroLia.DOCs.EventService
{
    internal abstract class TaskService
    {
        private readonly EventServerService _owner;

        /// <summary>
        /// Runs once before first use of any TaskService and marks dynamic macros as executing on
        /// the server.
        /// </summary>
        static TaskService()
        {
            DynamicMacro.ExecutionPlace = ExecutionPlace.Server;
        }

        public TaskService(EventServerService owner)
        {
            _owner = owner;
        }

        public void Start()
        {
            ThreadPool.QueueUserWorkItem(StartWorkerThread);
        }

        #region StartWorkerThread

        private void StartWorkerThread(object state)
        {
            ProductConfiguration.SetCurrentThreadCulture();
            WorkerThread();
        }

        public abstract void WorkerThread();

        #endregion

        public void Stop()
        {
            StopWorkerThread();
        }

        public abstract void StopWorkerThread();

        protected bool Connect()
        {
            return _owner.Connect(true);
        }
    }
}
