/*
 * Specialised class tree for process macros types: the base tree has this subclass build its
 * nodes, and one method fetches a fixed class.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Referencing;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Technology
{
    public class TechnologicalProcessMacrosTypeTree : SpecialClassTree<TechnologicalProcessMacrosType>
    {
        internal TechnologicalProcessMacrosTypeTree(ParameterGroup group)
            : base(group)
        {
        }

        /// <summary>
        /// classGuid is ignored, so every node is a TechnologicalProcessMacrosType bound to this
        /// tree.
        /// </summary>
        protected override TechnologicalProcessMacrosType CreateClassObject(Guid classGuid)
        {
            return new TechnologicalProcessMacrosType(this);
        }

        public TechnologicalProcessMacrosType GetTechnologicalProcessMacrosClass()
        {
            return Find(TechnologyClasses.TechnologyProcessMacrosType);
        }
    }
}
