/*
 * Specialised class tree for process cover types: this subclass builds the nodes the base tree
 * requests, and one method looks up a fixed class Guid.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Referencing;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model;

namespace SelroLia.Technology
{
    public class TechnologyProcessCoverTypeTree : SpecialClassTree<TechnologicalProcessCoverType>
    {
        internal TechnologyProcessCoverTypeTree(ParameterGroup group)
            : base(group)
        {
        }

        /// <summary>
        /// classGuid is not consulted, so every node is a TechnologicalProcessCoverType tied to
        /// this tree.
        /// </summary>
        protected override TechnologicalProcessCoverType CreateClassObject(Guid classGuid)
        {
            return new TechnologicalProcessCoverType(this);
        }
        
        public TechnologicalProcessCoverType GetTechnologicalProcessCoverClass()
        {
            return Find(TechnologyClasses.TechnologyProcessCoverType);
        }
    }
}
