/*
 * Specialised class tree for operation worker types: this subclass builds every node the base tree
 * requests, and one method returns a fixed class.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Referencing;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Technology
{
    public class TechnologyOperationWorkerTypeTree : SpecialClassTree<TechnologicalOperationWorkerType>
    {
        internal TechnologyOperationWorkerTypeTree(ParameterGroup group)
            : base(group)
        {
        }

        /// <summary>
        /// Ignores classGuid, so every node is a TechnologicalOperationWorkerType tied to this
        /// tree.
        /// </summary>
        protected override TechnologicalOperationWorkerType CreateClassObject(Guid classGuid)
        {
            return new TechnologicalOperationWorkerType(this);
        }
        
        public TechnologicalOperationWorkerType GetTechnologicalOperationWorkerClass()
        {
            return Find(TechnologyClasses.TechnologyOperationWorkerType);
        }
    }
}
