/*
 * Defines the notice class GUIDs and the class tree in which every notice class becomes a
 * ModificationNoticeType. Each flag tests for one exact class. ModificationNoticesReference uses
 * these flags, falling back on the base class, to choose the notice object type.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Nomenclature.ModificationNotices
{
    internal static class ModificationNoticesClasses
    {
        public static readonly Guid BaseModificationNotice = new Guid( "0d158c16-dd75-4ed2-b830-d9a5412b9121" );
        public static readonly Guid NFC = new Guid( "d740b152-0d2f-47d9-906f-d9caaf838cd8" );
        public static readonly Guid AdditionalNFC = new Guid( "842e4407-1db9-49b0-8106-8655f9efe838" );
        public static readonly Guid PreliminaryNFC = new Guid( "bf7bf96c-614b-4897-82d1-e755f34bafc9" );
        public static readonly Guid AdditionalPreliminaryNFC = new Guid( "4c6b82f3-d738-4093-a6d4-b1c831515124" );
        public static readonly Guid ProposalToChange = new Guid( "e15820e4-ea8b-4740-9ef5-49af440b3305" );
    }

    public class ModificationNoticeType : ClassObject
    {
        internal ModificationNoticeType( ModificationNoticeTypes owner ) : base( owner )
        {
        }

        public new ModificationNoticeTypes Classes
        {
            get { return (ModificationNoticeTypes)base.Classes; }
        }

        /// <summary>
        /// Exact GUID match, as in the flags below, so a class derived from NFC does not make this
        /// true.
        /// </summary>
        public bool IsNFC
        {
            get { return Guid.Equals( ModificationNoticesClasses.NFC ); }
        }

        public bool IsAdditionalNFC
        {
            get { return Guid.Equals( ModificationNoticesClasses.AdditionalNFC ); }
        }

        public bool IsPreliminaryNFC
        {
            get { return Guid.Equals( ModificationNoticesClasses.PreliminaryNFC ); }
        }

        public bool IsAdditionalPreliminaryNFC
        {
            get { return Guid.Equals( ModificationNoticesClasses.AdditionalPreliminaryNFC ); }
        }

        public bool IsProposalToChange
        {
            get { return Guid.Equals( ModificationNoticesClasses.ProposalToChange ); }
        }
    }

    public class ModificationNoticeTypes : SpecialClassTree<ModificationNoticeType>
    {
        internal ModificationNoticeTypes( ParameterGroup group ) : base( group )
        {
        }

        /// <summary>
        /// Looks up the base notice class by its GUID through Find.
        /// </summary>
        public ClassObject GetModificationNoticeBaseClass()
        {
            return Find( ModificationNoticesClasses.BaseModificationNotice );
        }

        /// <summary>
        /// The GUID is ignored, so each class becomes a ModificationNoticeType.
        /// </summary>
        protected override ModificationNoticeType CreateClassObject( Guid classGuid )
        {
            return new ModificationNoticeType( this );
        }
    }
}
