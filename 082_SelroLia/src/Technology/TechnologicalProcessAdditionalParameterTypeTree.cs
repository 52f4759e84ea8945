/*
 * Class tree over a parameter group in which every node is a
 * TechnologicalProcessAdditionalParameterType, with one lookup of a fixed class Guid from
 * TechnologyClasses.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Referencing;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Technology
{
    public class TechnologicalProcessAdditionalParameterTypeTree : SpecialClassTree<TechnologicalProcessAdditionalParameterType>
    {
        internal TechnologicalProcessAdditionalParameterTypeTree(ParameterGroup group)
            : base(group)
        {
        }

        /// <summary>
        /// classGuid is not consulted; the base gets this one type for every node.
        /// </summary>
        protected override TechnologicalProcessAdditionalParameterType CreateClassObject(Guid classGuid)
        {
            return new TechnologicalProcessAdditionalParameterType(this);
        }

        /// <summary>
        /// Looks up TechnologyProcessAdditionalParameterType, not a processing-mode class, despite
        /// the method name.
        /// </summary>
        public TechnologicalProcessAdditionalParameterType GetTechnologicalStepProcessingModeClass()
        {
            return Find(TechnologyClasses.TechnologyProcessAdditionalParameterType);
        }
    }
}
