/*
 * Automatic action that updates the changing object from a variant object and restores the
 * object's change notice links afterwards. It then checks in the objects the update changed.
 */
using System;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Nomenclature.ModificationNotices
{
    public class VariantReplaceActionReferenceObject : ActionReferenceObject
    {
        public static readonly Guid VariantObject = new Guid("503f4bb6-88a8-4658-a7a1-5f1979b9870f");

        internal VariantReplaceActionReferenceObject(ActionsReference reference) 
            : base(reference)
        {
        }
        
        public override bool IsAutomatic
        {
            get { return true; }
        }

        public NomenclatureObject VariantObj
        {
            get { return Links.ToOne[VariantObject].LinkedObject as NomenclatureObject; }
        }

        protected override bool ExecuteAction( out bool needCheckInNomenclatureObj )
        {
            needCheckInNomenclatureObj = false;

            var changingObj = ChangingObj as NomenclatureObject;
            if ( changingObj == null )
                return false;

            if ( !TryCheckOut( changingObj, out needCheckInNomenclatureObj ) )
                return false;

            // Change notice links are read before UpdateByVariant and added back after it, so the
            // object keeps the notices it had before the update.
            var changeNoticeLinksInfo = changingObj.GetObjects( NomenclatureObject.RelationKeys.ChangeNotices );
            var updatedObjects  = changingObj.UpdateByVariant( VariantObj );
            
            changingObj.Modify( nomObject => 
            {
                changeNoticeLinksInfo.ForEach( oldLinkedObj =>
                {
                    nomObject.AddLinkedObject( NomenclatureObject.RelationKeys.ChangeNotices, oldLinkedObj );
                } );
            }, reload: false );
            
            // Check-in runs only when the update returned changed objects; the changing object's
            // own checkout is reported through needCheckInNomenclatureObj.
            if ( updatedObjects.Count > 0 )
                Desktop.Desktop.CheckIn( updatedObjects, string.Format( Texts.VariantReplaceActionText, changingObj, VariantObj.VariantName ), true );

            return true;
        }
        
        protected override string ToStringBase()
        {
            return string.Format( Texts.VariantReplaceActionToStringText, ChangingObj, VariantObj );
        }

    }
}
