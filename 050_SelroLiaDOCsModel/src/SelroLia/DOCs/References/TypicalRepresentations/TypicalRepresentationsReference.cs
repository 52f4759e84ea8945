/*
 * Binds the typical representations reference, fixed by ReferenceId, to its class tree and object
 * types. The Factory builds the reference and TypicalRepresentationsTypes from a master group, and
 * CreateReferenceObjectForClass maps each class to a master file or secondary representation
 * object.
 */
using System;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.TypicalRepresentations
{
    public class TypicalRepresentationsReference : SpecialReference<TypicalRepresentationsReferenceObject>
    {
        public static readonly Guid ReferenceId = new Guid("ace2eb77-8d87-4191-864d-fd504dabef5f");

        public TypicalRepresentationsReference(ServerConnection connection)
            : base(connection, ReferenceId)
        {
        }

        /// <summary>
        /// Used only by Factory.CreateReference.
        /// </summary>
        private TypicalRepresentationsReference(ParameterGroup masterGroup)
            : base(masterGroup)
        {
        }


        public new TypicalRepresentationsTypes Classes => (TypicalRepresentationsTypes)base.Classes;


        protected override TypicalRepresentationsReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            // Classes outside this tree produce null, not an error.
            if (!(classObject is TypicalRepresentationsType type))
                return null;

            // The master file check comes first, so a class that passes both checks becomes a
            // MasterFileReferenceObject.
            if (type.IsMasterFileReferenceObject)
                return new MasterFileReferenceObject(this);

            if (type.IsSecondaryRepresentationReferenceObject)
                return new SecondaryRepresentationReferenceObject(this);

            // A TypicalRepresentationsType matching neither flag, such as one that only passes
            // IsTypicalRepresentationsReferenceObject, is rejected with an exception.
            throw new ArgumentException($"{GetType().Name} not supported type'{classObject}'", nameof(classObject));
        }

        public class Factory : SpecialReferenceFactory<TypicalRepresentationsReference, TypicalRepresentationsTypes>
        {
            internal Factory()
            {
            }

            public override TypicalRepresentationsReference CreateReference(ParameterGroup masterGroup) =>
                new TypicalRepresentationsReference(masterGroup);

            public override TypicalRepresentationsTypes CreateClassTree(ParameterGroup masterGroup) =>
                new TypicalRepresentationsTypes(masterGroup);
        }
    }
}
