/*
 * Specialised class tree for step surface parameter types: this subclass builds every node the
 * base requests, and one method fetches a fixed class Guid.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Technology
{
    public class TechnologyStepSurfaceParametersTypeTree : SpecialClassTree<TechnologyStepSurfaceParametersType>
    {
        internal TechnologyStepSurfaceParametersTypeTree(ParameterGroup group)
            : base(group)
        {
        }

        /// <summary>
        /// Ignores classGuid, so each node is a TechnologyStepSurfaceParametersType tied to this
        /// tree.
        /// </summary>
        protected override TechnologyStepSurfaceParametersType CreateClassObject(Guid classGuid)
        {
            return new TechnologyStepSurfaceParametersType(this);
        }

        public TechnologyStepSurfaceParametersType GetTechnologicalStepSurfaceParametersClass()
        {
            return Find(TechnologyClasses.TechnologyStepSurfaceParametersType);
        }
    }    
}
