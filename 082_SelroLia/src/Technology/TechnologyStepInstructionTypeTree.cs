/*
 * Specialised class tree for step instruction types: the base tree has this subclass create its
 * nodes, and one method fetches a fixed class.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Referencing;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Technology
{
    public class TechnologyStepInstructionTypeTree : SpecialClassTree<TechnologicalStepInstructionType>
    {
        internal TechnologyStepInstructionTypeTree(ParameterGroup group)
            : base(group)
        {
        }

        /// <summary>
        /// Ignores classGuid, so each node is a TechnologicalStepInstructionType bound to this
        /// tree.
        /// </summary>
        protected override TechnologicalStepInstructionType CreateClassObject(Guid classGuid)
        {
            return new TechnologicalStepInstructionType(this);
        }
        
        public TechnologicalStepInstructionType GetTechnologicalStepInstructionClass()
        {
            return Find(TechnologyClasses.TechnologyStepInstructionType);
        }
    }
}
