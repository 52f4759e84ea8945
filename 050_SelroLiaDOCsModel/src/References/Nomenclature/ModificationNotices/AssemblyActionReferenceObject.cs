/*
 * Base for actions that change a parent node's structure. It adds a second link, ChangingNode, and
 * marks the action automatic. The node becomes the object returned by GetChangingObject and
 * tracked by the base link and save handlers.
 */
using System;

namespace SelroLia.DOCs.Model.References.Nomenclature.ModificationNotices
{
    public abstract class AssemblyActionReferenceObject : ActionReferenceObject
    {
        public static readonly Guid ChangingNodeGuid = new Guid( "394747b4-3c13-490e-972d-f720f8b3daaa" );

        internal AssemblyActionReferenceObject( ActionsReference reference ) : base( reference )
        {
        }

        public override bool IsAutomatic
        {
            get { return true; }
        }

        public NomenclatureReferenceObject ChangingNode
        {
            get { return this.Links.ToOne[ChangingNodeGuid].LinkedObject as NomenclatureReferenceObject; }
        }
        
        public override Guid GetChangingNodeGuid()
        {
            return ChangingNodeGuid;
        }

        /// <summary>
        /// Linking the object that is already linked does nothing. The link is set inside a new
        /// edit session only when none is open; an open session is left for its owner to commit. On
        /// failure, only a session opened here is cancelled, and the exception is rethrown.
        /// </summary>
        public void SetChangingNode( NomenclatureReferenceObject newObject )
        {
            if ( Links.ToOne[ChangingNodeGuid].LinkedObject == newObject )
                return;

            bool wasChanging = Changing;
            if ( !wasChanging )
                BeginChanges( true );

            try
            {
                Links.ToOne[ChangingNodeGuid].SetLinkedObject( newObject );

                if ( !wasChanging )
                    EndChanges();
            }
            catch
            {
                if ( !wasChanging )
                    CancelChanges();

                throw;
            }
        }
        
        public override NomenclatureObject GetChangingObject()
        {
            return ChangingNode as NomenclatureObject;
        }
        
    }
}
