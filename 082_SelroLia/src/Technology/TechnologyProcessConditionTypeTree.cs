/*
 * Specialised class tree for process condition types: the base tree asks this subclass for its
 * nodes, and one method looks up the class at a fixed Guid from TechnologyClasses.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Referencing;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model;

namespace SelroLia.Technology
{
    public class TechnologyProcessConditionTypeTree : SpecialClassTree<TechnologicalProcessConditionType>
    {
        internal TechnologyProcessConditionTypeTree(ParameterGroup group)
            : base(group)
        {
        }

        /// <summary>
        /// classGuid is ignored, so each node is a TechnologicalProcessConditionType bound to this
        /// tree.
        /// </summary>
        protected override TechnologicalProcessConditionType CreateClassObject(Guid classGuid)
        {
            return new TechnologicalProcessConditionType(this);
        }
        
        public TechnologicalProcessConditionType GetTechnologicalProcessConditionClass()
        {
            return Find(TechnologyClasses.TechnologyProcessConditionType);
        }
    }
}
