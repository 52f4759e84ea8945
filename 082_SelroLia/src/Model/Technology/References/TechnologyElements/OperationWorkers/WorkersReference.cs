/*
 * Defines the workers reference and the nested factory that builds it together with its
 * WorkerTypes class tree from one master parameter group. The reference creates a
 * WorkerReferenceObject for each WorkerType class.
 */
using System.Diagnostics.CodeAnalysis;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources;

namespace SelroLia.Model.Technology.References.TechnologyElements.OperationWorkers
{
    /// <summary>
    /// Представляет справочник "Профессии и 'сложности' работ"
    /// </summary>
    public class WorkersReference : SpecialReference<WorkerReferenceObject>
    {
        /// <summary>
        /// Представляет фабрику для создания справочника "Профессии и 'сложности' работ".
        /// </summary>
        public class Factory : SpecialReferenceFactory<WorkersReference, WorkerTypes>
        {
            internal Factory()
            {
            }

            public override WorkersReference CreateReference(ParameterGroup masterGroup)
            {
                return new WorkersReference(masterGroup);
            }

            public override WorkerTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new WorkerTypes(masterGroup);
            }
        }

        /// <summary>
        /// The constructor is private, so instances come only from the nested factory.
        /// </summary>
        private WorkersReference(ParameterGroup masterGroup)
            : base(masterGroup)
        {
        }

        public new WorkerTypes Classes
        {
            get
            {
                return (WorkerTypes)base.Classes;
            }
        }

        protected override WorkerReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            // Any WorkerType yields a record, without a check of IsWorkerReferenceObject. A class
            // of another type yields null instead of an exception.
            WorkerType processorType = classObject as WorkerType;

            if (processorType == null)
            {
                return null;
            }

            return new WorkerReferenceObject(this);
        }
    }
}
