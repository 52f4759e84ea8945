/*
 * Class tree in which every node is a TechnologicalStepAdditionalParameterType, with one lookup of
 * a fixed class Guid from TechnologyClasses.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Referencing;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Technology
{
    public class TechnologicalStepAdditionalParameterTypeTree : SpecialClassTree<TechnologicalStepAdditionalParameterType>
    {
        internal TechnologicalStepAdditionalParameterTypeTree(ParameterGroup group)
            : base(group)
        {
        }

        /// <summary>
        /// classGuid is not consulted when the base asks for a node.
        /// </summary>
        protected override TechnologicalStepAdditionalParameterType CreateClassObject(Guid classGuid)
        {
            return new TechnologicalStepAdditionalParameterType(this);
        }

        /// <summary>
        /// Looks up TechnologyStepAdditionalParameterType, not the processing-mode class the name
        /// mentions.
        /// </summary>
        public TechnologicalStepAdditionalParameterType GetTechnologicalStepProcessingModeClass()
        {
            return Find(TechnologyClasses.TechnologyStepAdditionalParameterType);
        }
    }
}
