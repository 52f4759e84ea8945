/*
 * Extends a technological step with its own variable-data link group, exposed as null when the
 * step's links do not include that group.
 */
using System;

using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;

namespace SelroLia.Technology.References
{
	public class TypicalTechologyStep : TechnologicalStep
	{
        public static class TypicalTechnologyStepOneToManyGroups
        {
            /// <summary>
            /// This Guid differs from the VariableData group Guids used by the typical process and
            /// the typical operation.
            /// </summary>
            public static readonly Guid VariableData = new Guid("24a5bc24-3acf-4b19-aae0-aed3bb513d22");
        }

		internal TypicalTechologyStep(TechnologicalStepReference reference) : base(reference)
		{
		}
        public OneToManyRelation VariableData
        {
            get
            {
                // The group is found first so that a missing group gives null instead of reaching
                // the indexer.
                if (this.Links.ToMany.LinkGroups.Find(TypicalTechnologyStepOneToManyGroups.VariableData) != null)
                {
                    return this.Links.ToMany[TypicalTechnologyStepOneToManyGroups.VariableData];
                }
                return null;
            }
        }
	}
}
