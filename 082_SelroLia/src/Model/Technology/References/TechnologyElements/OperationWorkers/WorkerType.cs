/*
 * Wraps one class of the worker class tree. Classes narrows the owning tree to WorkerTypes, and
 * IsWorkerReferenceObject is true when the class inherits the class keyed by
 * WorkerTypes.Keys.WorkerReferenceObject.
 */
using System.Diagnostics.CodeAnalysis;

using SelroLia.DOCs.Model.Classes;

namespace SelroLia.Model.Technology.References.TechnologyElements.OperationWorkers
{
    /// <summary>
    /// Представляет класс как член справочника "Профессии и 'сложности' работ"
    /// </summary>
    public class WorkerType : ClassObject
    {
        internal WorkerType(WorkerTypes owner) : base(owner)
        {
        }

        public new WorkerTypes Classes
        {
            get { return (WorkerTypes)base.Classes; }
        }

        public bool IsWorkerReferenceObject
        {
            get { return IsInherit(WorkerTypes.Keys.WorkerReferenceObject); }
        }
    }
}
