/*
 * Specialised class tree over a parameter group in which every node is an AvailableParameterType,
 * with one lookup of a fixed class Guid taken from Technology2012Classes.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Technology
{
    public class AvailableParametersTypeTree : SpecialClassTree<AvailableParameterType>
    {
        internal AvailableParametersTypeTree(ParameterGroup group)
            : base(group)
        {
        }

        /// <summary>
        /// The base tree calls this to build its nodes, and classGuid is not consulted, so every
        /// node becomes the same type bound to this tree.
        /// </summary>
        protected override AvailableParameterType CreateClassObject(Guid classGuid)
        {
            return new AvailableParameterType(this);
        }

        public AvailableParameterType GetAvailableParameterType()
        {
            return Find(Technology2012Classes.AvailableParameterType);
        }
    }
}
