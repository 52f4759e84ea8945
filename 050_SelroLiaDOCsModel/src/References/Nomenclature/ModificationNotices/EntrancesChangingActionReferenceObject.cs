/*
 * Assembly action that rewrites the amount and remarks on the existing link between the changing
 * node and the changing object. The values come from the action's Count and Remarks.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Nomenclature.ModificationNotices
{
    public class EntrancesChangingActionReferenceObject : AssemblyActionReferenceObject
    {
        internal EntrancesChangingActionReferenceObject( ActionsReference reference ) : base( reference )
        {
        }

        public Int32Parameter Count
        {
            get { return (Int32Parameter)this.ParameterValues[Fields.Count]; }
        }

        public StringParameter Remarks
        {
            get { return (StringParameter)this.ParameterValues[Fields.Remarks]; }
        }

        protected override bool ExecuteAction( out bool needCheckInNomenclatureObj )
        {
            needCheckInNomenclatureObj = false;

            if ( !TryCheckOut( ChangingNode, out needCheckInNomenclatureObj ) )
                return false;

            // Uses the first link to the changing object; a missing link, or one of another type,
            // fails the action.
            NomenclatureHierarchyLink link = ChangingNode.Children.GetHierarchyLinks().FirstOrDefault( l => l.ChildObject == ChangingObj ) as NomenclatureHierarchyLink;
            if ( link == null )
                return false;

            // Unlike AddAction, which commits only a link still in edit mode, this opens its own
            // edit session around both writes.
            link.BeginChanges();
            link.Amount.Value = (int)Count;
            link.Remarks.Value = (string)this.Remarks;
            link.EndChanges();

            return true;
        }

        protected override string ToStringBase()
        {
            return string.Format( Texts.EntranceChangingActionText, ChangingObj, ChangingNode );
        }

        internal static class Fields
        {
            public static readonly Guid Count = new Guid( "d6a70068-a52a-48b2-9d3e-12a97edc51f7" );
            public static readonly Guid Remarks = new Guid( "08cc184d-b165-4558-aab0-4c7cee26bf38" );
        }
    }
}
