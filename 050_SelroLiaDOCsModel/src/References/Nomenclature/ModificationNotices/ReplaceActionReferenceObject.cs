/*
 * Replaces, under a nomenclature hierarchy node, the child link to the object being changed with a
 * link to a replacement object found through a one-to-one link. The new link keeps the parameter
 * values of the old one. ExecuteAction checks the node out, saves the old link's values, deletes
 * that link, creates the new one and applies the values. If creating the new link fails, it tries
 * to rebuild the original link.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model.Parameters;
using  SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Nomenclature.ModificationNotices
{
    public class ReplaceActionReferenceObject : AssemblyActionReferenceObject
    {
        public static readonly Guid NewObjectGuid = new Guid( "e4a96f59-fbb0-4ad0-b0b8-09cadcdda225" );

        internal ReplaceActionReferenceObject( ActionsReference reference ) : base( reference )
        {
        }

        public NomenclatureReferenceObject NewObject
        {
            get { return this.Links.ToOne[NewObjectGuid].LinkedObject as NomenclatureReferenceObject; }
        }

        protected override bool ExecuteAction( out bool needCheckInNomenclatureObj )
        {
            needCheckInNomenclatureObj = false;
            
            if ( !TryCheckOut( ChangingNode, out needCheckInNomenclatureObj) )
                return false;

            // Only the first link whose child is ChangingObj is replaced.
            NomenclatureHierarchyLink link = ChangingNode.Children.GetHierarchyLinks().FirstOrDefault( l => l.ChildObject == ChangingObj ) as NomenclatureHierarchyLink;
            if ( link == null )
                return false;

            // The values are saved here because the link is deleted below.
            var paramValues = link.ParameterValues.ToValueMap();
            string linkText = link.ToString();
            // Checked before deleting, so a missing replacement leaves the node untouched.
            if ( NewObject == null )
                return false;

            ChangingNode.DeleteLink( link );



            // A null link here means the old link has to be restored with its values.
            var newLink = ChangingNode.CreateChildLink( NewObject ) as NomenclatureHierarchyLink;
            if ( newLink == null )
            {
                link = ChangingNode.CreateChildLink( ChangingObj ) as NomenclatureHierarchyLink;
                if ( link != null )
                {
                    link.ParameterValues.SetValues( paramValues );
                    if ( link.Changing )
                        link.EndChanges();
                }
                // Failure is reported even when the original link was restored.
                return false;
            }
            link = newLink;

            link.ParameterValues.SetValues( paramValues );
            // Commits the copied values if the link is still being edited.
            if ( link.Changing )
                link.EndChanges();

            return true;
        }
        
        protected override string ToStringBase()
        {
            return string.Format( Texts.ReplaceActionToStringText, ChangingObj, NewObject, ChangingNode );
        }

    }
}
