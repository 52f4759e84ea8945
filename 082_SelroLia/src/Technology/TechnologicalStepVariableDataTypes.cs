/*
 * Class tree for step variable data types, in which this subclass builds the nodes for the base
 * and a property returns the class registered under TechnologicalStepVariableDataType.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Referencing;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Technology
{
    public class TechnologicalStepVariableDataTypes : SpecialClassTree<TechnologicalStepVariableDataType>
    {
        internal TechnologicalStepVariableDataTypes(ParameterGroup group)
            : base(group)
        {
        }

        /// <summary>
        /// The same type is built for every classGuid.
        /// </summary>
        protected override TechnologicalStepVariableDataType CreateClassObject(Guid classGuid)
        {
            return new TechnologicalStepVariableDataType(this);
        }

        /// <summary>
        /// Each read repeats the Find lookup; nothing is cached.
        /// </summary>
        public TechnologicalStepVariableDataType TechnologicalStepVariableData
        {
            get
            {
                return Find(TechnologyClasses.TechnologicalStepVariableDataType);
            }
        }
    }
}
