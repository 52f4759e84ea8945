/*
 * Extends a technological operation with typed access to its variable-data link group and to the
 * typical process that owns it.
 */
using System;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;

namespace SelroLia.Technology.References
{
    public class TypicalTechnologyOperation : TechnologicalOperation
    {
        public static class TypicalTechnologyOperationOneToManyGroups
        {
            public static readonly Guid VariableData = new Guid("72e41006-7d8f-4e99-89e8-a669f323c1fa");
        }


        internal TypicalTechnologyOperation(TechnologicalOperationReference reference) : base(reference)
        {
        }

        public OneToManyRelation VariableData
        {
            get
            {
                // The group is looked up first, so an operation whose links lack it gets null
                // instead of the indexer being called.
                if (this.Links.ToMany.LinkGroups.Find(TypicalTechnologyOperationOneToManyGroups.VariableData) != null)
                {
                    return this.Links.ToMany[TypicalTechnologyOperationOneToManyGroups.VariableData];
                }
                return null;
            }
        }

        public TypicalTechnologyProcess TypicalTechnologyProcess
        {
            get
            {
                // This is a direct cast: a master of another type throws InvalidCastException,
                // while a null master gives null.
                return (TypicalTechnologyProcess)this.MasterObject;
            }
        }
    }
}
