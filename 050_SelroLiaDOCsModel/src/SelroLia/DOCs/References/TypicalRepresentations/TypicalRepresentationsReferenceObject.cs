/*
 * Serves as the abstract base of both typical representation object kinds. It gives them the typed
 * Class, the Name and PresentationCode parameters, and the GUID keys for every field and relation
 * the subclasses read.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;

using System;

namespace SelroLia.DOCs.References.TypicalRepresentations
{
    public abstract class TypicalRepresentationsReferenceObject : SpecialReferenceObject<TypicalRepresentationsReference>
    {
        protected TypicalRepresentationsReferenceObject(TypicalRepresentationsReference reference)
            : base(reference)
        {
        }

        /// <summary>
        /// This cast of base Class is valid because this reference's class tree creates only
        /// TypicalRepresentationsType objects.
        /// </summary>
        public new TypicalRepresentationsType Class => (TypicalRepresentationsType)base.Class;

        public StringParameter Name =>
            (StringParameter)this[TypicalRepresentationsReferenceObject.FieldKeys.Name];

        public StringParameter PresentationCode =>
            (StringParameter)this[TypicalRepresentationsReferenceObject.FieldKeys.PresentationCode];


        /// <summary>
        /// Hides the inherited FieldKeys. It also holds LOD, ByDefault,
        /// AutoGenerationRepresentation and Disable, which only the subclasses read.
        /// </summary>
        public new static class FieldKeys
        {
            public static readonly Guid
                Name = new Guid("832f3654-c48a-4f6b-9fce-dc41894c7be6"),
                PresentationCode = new Guid("8d8d9fb8-1d44-4129-9dd9-02906eb0e18b"),
                LOD = new Guid("6a5ff535-96dd-4c62-892f-a9ea84f927a4"),
                ByDefault = new Guid("373676a6-c95a-4050-9e54-2b8eaa4ba414"),
                AutoGenerationRepresentation = new Guid("629f7de3-1fc9-4a90-aa16-48de1df5cc4d"),
                Disable = new Guid("de92f825-d93c-4959-b3a8-4696bd1a9884");
        }

        /// <summary>
        /// The two relations belong to different subclasses: LinkDefaultRepresentation to
        /// MasterFileReferenceObject, and FileExportParameters to
        /// SecondaryRepresentationReferenceObject.
        /// </summary>
        public new static class RelationKeys
        {
            public static readonly Guid 
                LinkDefaultRepresentation = new Guid("d386bd82-ca6d-4026-a9e8-0039a8100738"),
                FileExportParameters = new Guid("fce4beb6-774b-44b8-a572-c45d45d4fc4b");
        }
    }
}
