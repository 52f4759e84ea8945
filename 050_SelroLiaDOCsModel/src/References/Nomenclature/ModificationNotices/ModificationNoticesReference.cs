/*
 * Holds modification notices, and its factory builds both the reference and its
 * ModificationNoticeTypes tree. CreateReferenceObjectForClass turns a notice class into the
 * matching notice object.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Nomenclature.ModificationNotices
{
    public class ModificationNoticesReference : SpecialReference<ModificationNoticAbstractReferenceObject>
    {
        public static Guid ModificationNoticesReferenceGuid = new Guid( "4853c5ce-6b8a-48ac-94bf-e80cdbcb4c1b" );
        public static Guid ActionsGroupGuid = new Guid( "6ff6c470-9073-4a4d-ab17-f19c2755aef0" );

        private ModificationNoticesReference( ParameterGroup masterGroup ) : base ( masterGroup )
        {
        }

        internal new class Factory : SpecialReferenceFactory<ModificationNoticesReference, ModificationNoticeTypes>
        {
            public override ModificationNoticesReference CreateReference( ParameterGroup masterGroup )
            {
                return new ModificationNoticesReference( masterGroup );
            }

            public override ModificationNoticeTypes CreateClassTree( ParameterGroup masterGroup )
            {
                return new ModificationNoticeTypes( masterGroup );
            }
        }

        /// <summary>
        /// Exact types are tried first. Next, any class for which IsInherit on the base notice
        /// class is true gets ModificationNoticeBaseReferenceObject, and anything else gets the
        /// abstract type. For example, a class derived from NFC fails the exact IsNFC test and
        /// lands in the base case.
        /// </summary>
        protected override ModificationNoticAbstractReferenceObject CreateReferenceObjectForClass( ClassObject classObject )
        {
           
           // A class outside this tree yields null instead of an exception, unlike
           // ActionsReference.
           if (!(classObject is ModificationNoticeType  modificationNoticeType))
                return null;
           
            if (modificationNoticeType.IsNFC)
                return new ModificationNoticeReferenceObject( this );

            if (modificationNoticeType.IsAdditionalNFC)
                return new AdditionalModificationNoticeReferenceObject( this );

            if (modificationNoticeType.IsPreliminaryNFC)
                return new PreliminaryModificationNoticeReferenceObject( this );

            if ( modificationNoticeType.IsAdditionalPreliminaryNFC )
                return new AdditionalPreliminaryModificationNoticesReferenceObject( this );

            if ( modificationNoticeType.IsProposalToChange )
                return new ProposalToChangeReferenceObject( this );

            if ( modificationNoticeType.IsInherit( ModificationNoticesClasses.BaseModificationNotice ) )
                return new ModificationNoticeBaseReferenceObject( this );

            return new ModificationNoticAbstractReferenceObject( this );
        }
    }
}
