/*
 * Selects CAD objects in an interactive control by their search IDs and reports the resulting
 * current selection. GetData looks up each ID in the control's document, assigns the found objects
 * to SelectedObjects, then reads back SelectedObject and serializes it as a FoundCADObjectMessage.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.DOCs.Model.FilePreview.Contract;
using SelroLia.Technology.SelectorFilePreviewPlugin.Common;
using SelroLia.Technology.SelectorFilePreviewPlugin.FilePreviewSide;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.DOCsSide
{
    [Serializable]
    public class SelectCADModelObjectCollectionMessage : BaseDOCsMessage
    {
        #region Свойства

        public List<string> SearchObjectIDCollection { get; }

        #endregion

        #region Ctors

        public SelectCADModelObjectCollectionMessage( Guid sessionID, List<string> searchObjectIDCollection )
            : base( sessionID )
        {
            SearchObjectIDCollection = searchObjectIDCollection;
        }

        #endregion

        public override byte[] GetData( object control, IFilePreviewPluginCallback callback )
        {
            if ( control is IInteractiveCADControl iControl )
            {
                var cadObjectInfoCollection = new List<CADObjectInfo>();
                // With no ID list or no document, the collection stays empty. IDs that
                // FindCADObject cannot resolve are skipped: for IDs a, b and c where only b
                // resolves, one object is selected.
                if ( SearchObjectIDCollection != null && iControl.Document != null )
                {
                    foreach ( var searchObjectID in SearchObjectIDCollection )
                    {
                        var cadObjectInfo = iControl.Document.FindCADObject( searchObjectID );
                        if ( cadObjectInfo != null )
                            cadObjectInfoCollection.Add( cadObjectInfo );
                    }
                }

                // An empty result is assigned as null rather than as an empty list.
                iControl.SelectedObjects = cadObjectInfoCollection.Count > 0 ? cadObjectInfoCollection : null;

                var cadObject = iControl.SelectedObject;
                if ( cadObject != null )
                {
                    return new FoundCADObjectMessage( cadObject ).Serialize();
                }
            }
            // Null is returned when control is not an IInteractiveCADControl or when it reports no
            // SelectedObject after the assignment.
            return null;
        }
    }
}
