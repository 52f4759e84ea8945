/*
 * Specialised class tree for operation instruction types: the base tree has this subclass create
 * its nodes, and one method fetches the class at a fixed Guid.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Referencing;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Technology
{
    public class TechnologyOperationInstructionTypeTree : SpecialClassTree<TechnologicalOperationInstructionType>
    {
        internal TechnologyOperationInstructionTypeTree(ParameterGroup group)
            : base(group)
        {
        }

        /// <summary>
        /// classGuid is not consulted, so every node is a TechnologicalOperationInstructionType
        /// bound to this tree.
        /// </summary>
        protected override TechnologicalOperationInstructionType CreateClassObject(Guid classGuid)
        {
            return new TechnologicalOperationInstructionType(this);
        }
        
        public TechnologicalOperationInstructionType GetTechnologicalOperationInstructionClass()
        {
            return Find(TechnologyClasses.TechnologyOperationInstructionType);
        }
    }
}
