/*
 * Specialised class tree for process surface types: this subclass builds every node the base
 * requests, and one method returns a fixed class.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Referencing;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Technology
{
    public class TechnologyProcessSurfaceTypeTree : SpecialClassTree<TechnologicalProcessSurfaceType>
    {
        internal TechnologyProcessSurfaceTypeTree(ParameterGroup group)
            : base(group)
        {
        }

        /// <summary>
        /// classGuid is ignored, so every node is a TechnologicalProcessSurfaceType tied to this
        /// tree.
        /// </summary>
        protected override TechnologicalProcessSurfaceType CreateClassObject(Guid classGuid)
        {
            return new TechnologicalProcessSurfaceType(this);
        }

        public TechnologicalProcessSurfaceType GetTechnologicalProcessSurfaceClass()
        {
            return Find(TechnologyClasses.TechnologyProcessSurfaceType);
        }
    }
}
