/*
 * Class tree of the workers reference. The WorkerReferenceObject property finds the class with
 * that key through Find, and CreateClassObject builds the typed class objects.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Model.Technology.References.TechnologyElements.OperationWorkers
{
    /// <summary>
    /// Представляет коллекцию клсассов для справочника "Профессии и 'сложности' работ"
    /// </summary>
    public class WorkerTypes : SpecialClassTree<WorkerType>
    {
        public class Keys
        {
            public static readonly Guid WorkerReferenceObject = new Guid("aec185c3-6349-4bad-aa92-04763c922493");
        }

        internal WorkerTypes(ParameterGroup group) : base(group)
        {
        }

        public WorkerType WorkerReferenceObject
        {
            get { return Find(Keys.WorkerReferenceObject); }
        }
        
        /// <summary>
        /// classGuid is not used, so each class of this tree is a WorkerType whatever its key.
        /// </summary>
        protected override WorkerType CreateClassObject(Guid classGuid)
        {
            return new WorkerType(this);
        }
    }
}
