/*
 * Specialised class tree for operation DSE types: the base tree asks this subclass for its node
 * objects, and one method fetches the class at a fixed Guid.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Referencing;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Technology
{
    public class TechnologicalOperationDSETypeTree : SpecialClassTree<TechnologicalOperationDSEType>
    {
        internal TechnologicalOperationDSETypeTree(ParameterGroup group)
            : base(group)
        {
        }

        /// <summary>
        /// Ignores classGuid, so each node is a TechnologicalOperationDSEType tied to this tree.
        /// </summary>
        protected override TechnologicalOperationDSEType CreateClassObject(Guid classGuid)
        {
            return new TechnologicalOperationDSEType(this);
        }

        public TechnologicalOperationDSEType GetTechnologicalOperationDSEClass()
        {
            return Find(TechnologyClasses.TechnologyOperationDSEType);
        }
    }
}
