/*
 * Class tree of the typical representations reference that creates every class as a
 * TypicalRepresentationsType and looks up the three known classes by GUID.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.TypicalRepresentations
{
    public class TypicalRepresentationsTypes : SpecialClassTree<TypicalRepresentationsType>
    {
        public static class Keys
        {
            public static readonly Guid
                TypicalRepresentationsReferenceObject = new Guid("7b8de5df-1a44-4fa1-b24b-4879c7dad6d3"),
                SecondaryRepresentationReferenceObject = new Guid("9af661c1-dd6a-4415-b496-6e6677c49379"),
                MasterFileReferenceObject = new Guid("33371a2d-b650-43a8-a514-0712dfdf3bc6");
        }

        internal TypicalRepresentationsTypes(ParameterGroup group) : base(group) { }

        /// <summary>
        /// Each lookup calls Find with a key from Keys on every access.
        /// </summary>
        public TypicalRepresentationsType TypicalRepresentationsReferenceObject => Find(Keys.TypicalRepresentationsReferenceObject);
        public TypicalRepresentationsType SecondaryRepresentationReferenceObject => Find(Keys.SecondaryRepresentationReferenceObject);
        public TypicalRepresentationsType MasterFileReferenceObject => Find(Keys.MasterFileReferenceObject);

        /// <summary>
        /// The classGuid is not used, so the kind of a class is read later from its Is flags rather
        /// than from its CLR type.
        /// </summary>
        protected override TypicalRepresentationsType CreateClassObject(Guid classGuid) =>
            new TypicalRepresentationsType(this);
    }
}
