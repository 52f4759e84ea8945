/*
 * Class object of the typical representations tree, whose flags tell which object kind a class
 * maps to.
 */
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.References.TypicalRepresentations
{
    public class TypicalRepresentationsType : ClassObject
    {
        internal TypicalRepresentationsType(TypicalRepresentationsTypes owner)
            : base(owner)
        {
        }

        public new TypicalRepresentationsTypes Classes => (TypicalRepresentationsTypes)base.Classes;

        /// <summary>
        /// Each flag calls IsInherit with the matching key from TypicalRepresentationsTypes.Keys.
        /// The reference uses the second and third flags to choose the object type.
        /// </summary>
        public bool IsTypicalRepresentationsReferenceObject => IsInherit(TypicalRepresentationsTypes.Keys.TypicalRepresentationsReferenceObject);
        public bool IsSecondaryRepresentationReferenceObject => IsInherit(TypicalRepresentationsTypes.Keys.SecondaryRepresentationReferenceObject);
        public bool IsMasterFileReferenceObject => IsInherit(TypicalRepresentationsTypes.Keys.MasterFileReferenceObject);
    }
}
