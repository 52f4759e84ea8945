/*
 * Specialised class tree for process surface parameter types: the base asks this subclass to build
 * its nodes, and one method fetches a fixed class.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Technology
{
    public class TechnologyProcessSurfaceParametersTypeTree : SpecialClassTree<TechnologyProcessSurfaceParametersType>
    {
        internal TechnologyProcessSurfaceParametersTypeTree(ParameterGroup group)
            : base(group)
        {
        }

        /// <summary>
        /// Ignores classGuid, so each node is a TechnologyProcessSurfaceParametersType bound to
        /// this tree.
        /// </summary>
        protected override TechnologyProcessSurfaceParametersType CreateClassObject(Guid classGuid)
        {
            return new TechnologyProcessSurfaceParametersType(this);
        }

        public TechnologyProcessSurfaceParametersType GetTechnologicalSurfaceParametersClass()
        {
            return Find(TechnologyClasses.TechnologyProcessSurfaceParametersType);
        }
    }
}
