/*
 * Holds modification notice actions, and its factory builds both the reference and its
 * ActionsTypes class tree. CreateReferenceObjectForClass maps an action class to the matching
 * action object type by testing ActionType flags in a fixed order.
 */
using System;
using SelroLia.DOCs.Model.Attributes;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Nomenclature.ModificationNotices
{
    public class ActionsReference : SpecialReference<ActionReferenceObject>
    {
        private ActionsReference( ParameterGroup masterGroup ) : base( masterGroup )
        {
        }

        internal new class Factory : SpecialReferenceFactory<ActionsReference, ActionsTypes>
        {
            public override ActionsReference CreateReference( ParameterGroup masterGroup )
            {
                return new ActionsReference( masterGroup );
            }

            public override ActionsTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new ActionsTypes( masterGroup );
            }
        }

        /// <summary>
        /// The first matching flag wins, so order matters. ReplaceFileEdit and CancelEdit are
        /// tested before Edit: if such a class also passes IsEditAction, testing Edit first would
        /// turn it into a plain EditActionReferenceObject.
        /// </summary>
        protected override ActionReferenceObject CreateReferenceObjectForClass( ClassObject classObject )
        {
            ActionType action = classObject as ActionType;
            // A class object that is not an ActionType is rejected with NullReferenceException.
            if ( action == null )
                throw new NullReferenceException();

            if ( action.IsDeleteAction)
                return new DeleteActionReferenceObject( this );
            
            if  (action.IsAddAction)
                return new AddActionReferenceObject( this );

            if ( action.IsEntrancesChangingAction)
                return new EntrancesChangingActionReferenceObject( this );
            
            if ( action.IsReplaceAction )
                return new ReplaceActionReferenceObject( this );

            if ( action.IsVariantReplaceAction )
                return new VariantReplaceActionReferenceObject( this );

            if ( action.IsReplaceFileEditAction )
                return new ReplaceFileEditActionReferenceObject( this );

            if ( action.IsCancelEditAction )
                return new CancelEditActionReferenceObject( this );

            if (action.IsEditAction)
                return new EditActionReferenceObject( this );

            // Action classes matching none of the flags end here, including one whose only flag is
            // IsAssemblyAction.
            throw new ArgumentException( string.Format( "{0} not supported type'{1}'", this.GetType().Name, classObject ), "classObject" );
        }

        /// <summary>
        /// Null if the base class tree is not an ActionsTypes.
        /// </summary>
        public ActionsTypes Classes
        {
            get { return base.Classes as ActionsTypes; }
        }

    }
}
