/*
 * Specialised class tree for step parameter types: this subclass builds the nodes the base asks
 * for, and one method looks up a fixed class.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;


namespace SelroLia.Technology
{
    public class TechnologyStepParametersTypeTree : SpecialClassTree<TechnologyStepParametersType>
    {
        internal TechnologyStepParametersTypeTree(ParameterGroup group)
            : base(group)
        {
        }

        /// <summary>
        /// classGuid is not consulted, so every node is a TechnologyStepParametersType tied to this
        /// tree.
        /// </summary>
        protected override TechnologyStepParametersType CreateClassObject(Guid classGuid)
        {
            return new TechnologyStepParametersType(this);
        }

        public TechnologyStepParametersType GetTechnologicalStepParametersClass()
        {
            return Find(TechnologyClasses.TechnologyStepParametersType);
        }
    }
}
