/*
 * Assembly action that adds the changing object as a child of the changing node and writes the
 * action's Count and Comment onto the new link's Amount and Remarks.
 */
using System;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Nomenclature.ModificationNotices
{
    public class AddActionReferenceObject : AssemblyActionReferenceObject
    {
        internal AddActionReferenceObject( ActionsReference reference ) : base( reference )
        {
        }

        public Int32Parameter Count
        {
            get { return (Int32Parameter)this.ParameterValues[Fields.Count]; }
        }

        public StringParameter Comment
        {
            get { return (StringParameter)this.ParameterValues[Fields.Comment]; }
        }

        protected override bool ExecuteAction( out bool needCheckInNomenclatureObj )
        {
            needCheckInNomenclatureObj = false;

            // The node is checked out, not the child, because the new link is created under it.
            if ( !TryCheckOut( ChangingNode, out needCheckInNomenclatureObj ) )
                return false;

            // If the created link is not a NomenclatureHierarchyLink, the action fails without
            // setting any values.
            NomenclatureHierarchyLink link = ChangingNode.CreateChildLink( ChangingObj ) as NomenclatureHierarchyLink;
            if ( link == null )
                return false;

            link.Amount.Value = (int)Count;
            link.Remarks.Value = (string)Comment;
            // The link is committed here only if it was left in edit mode.
            if ( link.Changing )
                link.EndChanges();

            return true;
        }

        protected override string ToStringBase()
        {
            return string.Format( Texts.AddActionToStringText, ChangingObj, ChangingNode );
        }

        /// <summary>
        /// Count and Comment share their GUIDs with Count and Remarks in
        /// EntrancesChangingActionReferenceObject.
        /// </summary>
        internal static class Fields
        {
            public static readonly Guid Count = new Guid( "d6a70068-a52a-48b2-9d3e-12a97edc51f7" );
            public static readonly Guid Comment = new Guid( "08cc184d-b165-4558-aab0-4c7cee26bf38" );
        }
    }
}
