/*
 * Class tree over a parameter group in which every node is a
 * TechnologicalOperationAdditionalParameterType, with one lookup of a fixed class Guid from
 * TechnologyClasses.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Referencing;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Technology
{
    public class TechnologicalOperationAdditionalParameterTypeTree : SpecialClassTree<TechnologicalOperationAdditionalParameterType>
    {
        internal TechnologicalOperationAdditionalParameterTypeTree(ParameterGroup group)
            : base(group)
        {
        }

        /// <summary>
        /// The base tree calls this to build each node, and classGuid is not consulted.
        /// </summary>
        protected override TechnologicalOperationAdditionalParameterType CreateClassObject(Guid classGuid)
        {
            return new TechnologicalOperationAdditionalParameterType(this);
        }

        /// <summary>
        /// Looks up TechnologyOperationAdditionalParameterType, whatever the method name says.
        /// </summary>
        public TechnologicalOperationAdditionalParameterType GetTechnologicalStepProcessingModeClass()
        {
            return Find(TechnologyClasses.TechnologyOperationAdditionalParameterType);
        }
    }
}
