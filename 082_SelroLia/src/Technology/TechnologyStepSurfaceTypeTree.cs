/*
 * Specialised class tree for step surface types: the base tree has this subclass build its nodes,
 * and one method returns a fixed class.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Referencing;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Technology
{
    public class TechnologyStepSurfaceTypeTree : SpecialClassTree<TechnologicalStepSurfaceType>
    {
        internal TechnologyStepSurfaceTypeTree(ParameterGroup group)
            : base(group)
        {
        }

        /// <summary>
        /// classGuid is not consulted, so every node is a TechnologicalStepSurfaceType bound to
        /// this tree.
        /// </summary>
        protected override TechnologicalStepSurfaceType CreateClassObject(Guid classGuid)
        {
            return new TechnologicalStepSurfaceType(this);
        }

        public TechnologicalStepSurfaceType GetTechnologicalStepSurfaceClass()
        {
            return Find(TechnologyClasses.TechnologyStepSurfaceType);
        }
    }
}
