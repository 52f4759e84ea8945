/*
 * Defines the GUIDs of the action classes and the class tree that wraps every action class in an
 * ActionType. Each ActionType flag asks IsInherit about one of these GUIDs. ActionsReference reads
 * those flags to decide which action object to create.
 */
using System;

namespace SelroLia.DOCs.Model.References.Nomenclature.ModificationNotices
{
    /// <summary>
    /// Action has the same value as ActionReferenceObject.Fields.ActionClassGuid.
    /// </summary>
    internal static class ActionsClasses
    {
        public static readonly Guid Action = new Guid( "e7fc0f83-3c9b-4dd4-9cc9-4c2d8df11127" );
        public static readonly Guid AssemblyAction = new Guid( "7ae75009-cb9b-44f9-9640-1c488ff99df7" );
        public static readonly Guid DeleteAction = new Guid( "0e5d0e32-9b88-41a1-b859-2bbca9446bb4" );
        public static readonly Guid AddAction = new Guid( "b49ce23d-6689-43d4-b04e-c90863c1749b" );
        public static readonly Guid ReplaceAction = new Guid( "d544bad6-5dfa-4b27-8751-d1ae3410a624" );
        public static readonly Guid EntrancesChangingAction = new Guid( "bfaa1581-29f2-4474-90ad-8fc695e18173" );
        public static readonly Guid VariantReplaceAction = new Guid( "cdf6898b-0234-4268-9589-677861ca51f3" );
        public static readonly Guid EditAction = new Guid( "0b5d5131-53f5-4a11-9e5d-af1dab6c12ed" );
        public static readonly Guid ReplaceFileEditAction = new Guid( "a44d648f-6d89-4d67-b447-433f71beb2c2" );
        public static readonly Guid CancelEditAction = new Guid( "dc7a1807-9619-4ca0-8d79-c9b8b42a268f" );
    }

    public class ActionsTypes : SelroLia.DOCs.Model.Classes.SpecialClassTree<ActionType>
    {
        internal ActionsTypes( SelroLia.DOCs.Model.Structure.ParameterGroup group ) : base( group )
        {
        }

        /// <summary>
        /// The GUID is ignored, so every class in the tree becomes an ActionType.
        /// </summary>
        protected override ActionType CreateClassObject( Guid classGuid )
        {
            return new ActionType( this );
        }
    }

    /// <summary>
    /// Its flags go through IsInherit, unlike ModificationNoticeType, whose flags compare its own
    /// GUID exactly.
    /// </summary>
    public class ActionType : SelroLia.DOCs.Model.Classes.ClassObject
    {
        internal ActionType(ActionsTypes owner) :
            base(owner)
        {
        }

        public bool IsAssemblyAction
        {
            get { return IsInherit( ActionsClasses.AssemblyAction ); }
        }

        public bool IsDeleteAction
        {
            get { return IsInherit( ActionsClasses.DeleteAction ); }
        }

        public bool IsAddAction
        {
            get { return IsInherit( ActionsClasses.AddAction ); }
        }

        public bool IsEditAction
        {
            get { return IsInherit( ActionsClasses.EditAction ); }
        }

        public bool IsEntrancesChangingAction
        {
            get { return IsInherit( ActionsClasses.EntrancesChangingAction ); }
        }
        
        public bool IsReplaceAction
        {
            get { return IsInherit( ActionsClasses.ReplaceAction ); }
        }

        public bool IsVariantReplaceAction
        {
            get { return IsInherit( ActionsClasses.VariantReplaceAction ); }
        }

        public bool IsReplaceFileEditAction
        {
            get { return IsInherit( ActionsClasses.ReplaceFileEditAction ); }
        }

        public bool IsCancelEditAction
        {
            get { return IsInherit( ActionsClasses.CancelEditAction ); }
        }

        /// <summary>
        /// Hides the base Classes with a cast, which throws InvalidCastException if the owning tree
        /// is not ActionsTypes.
        /// </summary>
        public new ActionsTypes Classes
        {
            get { return(ActionsTypes)base.Classes; }
        }
    }
}
