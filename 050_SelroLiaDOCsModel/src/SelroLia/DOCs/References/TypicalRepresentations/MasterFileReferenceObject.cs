/*
 * Represents the master file object of the typical representations reference. It exposes the
 * ByDefault flag and manages the LinkDefaultRepresentation relation, which ties it to secondary
 * representations.
 */
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.References.TypicalRepresentations
{
    public class MasterFileReferenceObject : TypicalRepresentationsReferenceObject
    {
        internal MasterFileReferenceObject(TypicalRepresentationsReference reference)
            : base(reference)
        {
        }

        public BooleanParameter ByDefault 
            => (BooleanParameter)this[TypicalRepresentationsReferenceObject.FieldKeys.ByDefault];

        /// <summary>
        /// OfType filters out objects on the relation that are not
        /// SecondaryRepresentationReferenceObject. The result is a new list, so changing it does
        /// not touch the link.
        /// </summary>
        public List<SecondaryRepresentationReferenceObject> GetDefaultSecondaryRepresentations()
            => GetObjects(TypicalRepresentationsReferenceObject.RelationKeys.LinkDefaultRepresentation)
            .OfType<SecondaryRepresentationReferenceObject>().ToList();

        /// <summary>
        /// Returns the AddLinkedObject result cast back to the secondary type.
        /// </summary>
        public SecondaryRepresentationReferenceObject AddLinkDefaultRepresentation(SecondaryRepresentationReferenceObject secondaryRepresentation) 
            => (SecondaryRepresentationReferenceObject)AddLinkedObject(TypicalRepresentationsReferenceObject.RelationKeys.LinkDefaultRepresentation, secondaryRepresentation);

        public bool RemoveLinkDefaultRepresentation(SecondaryRepresentationReferenceObject secondaryRepresentation) 
            => RemoveLinkedObject(TypicalRepresentationsReferenceObject.RelationKeys.LinkDefaultRepresentation, secondaryRepresentation);
    }
}
