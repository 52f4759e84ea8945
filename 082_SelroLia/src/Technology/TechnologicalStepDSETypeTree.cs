/*
 * Specialised class tree for step DSE types: the base tree asks this subclass for its node
 * objects, and one method fetches a fixed class.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Referencing;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Technology
{
    public class TechnologicalStepDSETypeTree : SpecialClassTree<TechnologicalStepDSEType>
    {
        internal TechnologicalStepDSETypeTree(ParameterGroup group)
            : base(group)
        {
        }

        /// <summary>
        /// Ignores classGuid, so each node is a TechnologicalStepDSEType tied to this tree.
        /// </summary>
        protected override TechnologicalStepDSEType CreateClassObject(Guid classGuid)
        {
            return new TechnologicalStepDSEType(this);
        }

        public TechnologicalStepDSEType GetTechnologicalStepDSEClass()
        {
            return Find(TechnologyClasses.TechnologyStepDSEType);
        }
    }
}
