/*
 * Specialised class tree for step processing-mode types: the base tree asks this subclass for its
 * nodes, and one method looks up the class at a fixed Guid from TechnologyClasses.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Referencing;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Technology
{
    public class TechnologyStepProcessingModeTypeTree : SpecialClassTree<TechnologicalStepProcessingModeType>
    {
        internal TechnologyStepProcessingModeTypeTree(ParameterGroup group)
            : base(group)
        {
        }

        /// <summary>
        /// classGuid is ignored, so every node is a TechnologicalStepProcessingModeType bound to
        /// this tree.
        /// </summary>
        protected override TechnologicalStepProcessingModeType CreateClassObject(Guid classGuid)
        {
            return new TechnologicalStepProcessingModeType(this);
        }
        
        public TechnologicalStepProcessingModeType GetTechnologicalStepProcessingModeClass()
        {
            return Find(TechnologyClasses.TechnologyStepProcessingModeType);
        }
    }
}
