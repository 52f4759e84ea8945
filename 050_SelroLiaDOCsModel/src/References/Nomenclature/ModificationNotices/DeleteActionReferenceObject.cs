/*
 * Assembly action that removes the hierarchy link from the changing node to the changing object.
 */
using System.Linq;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.Model.References.Files;

namespace SelroLia.DOCs.Model.References.Nomenclature.ModificationNotices
{
    public class DeleteActionReferenceObject : AssemblyActionReferenceObject
    {
        internal DeleteActionReferenceObject( ActionsReference reference ) : base( reference )
        {
        }

        protected override bool ExecuteAction( out bool needCheckInNomenclatureObj )
        {
            needCheckInNomenclatureObj = false;

            if ( !TryCheckOut( ChangingNode, out needCheckInNomenclatureObj ) )
                return false;

            // Only the first link to that child is deleted. If the node has no such link, the
            // action fails with the node already checked out.
            ComplexHierarchyLink link = ChangingNode.Children.GetHierarchyLinks().FirstOrDefault( l => l.ChildObject == ChangingObj );
            if ( link == null )
                return false;

            ChangingNode.DeleteLink( link );

            return true;
        }
        
        protected override string ToStringBase()
        {
            return string.Format( Texts.DeleteActionToStringText, ChangingObj, ChangingNode );
        }

    }
}
