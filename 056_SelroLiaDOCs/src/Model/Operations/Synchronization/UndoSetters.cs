/*
 * Attaches an undo manager to each reference reachable from synchronization objects, resource
 * objects or a resources manager, so changes made through them are recorded by that manager. Every
 * overload ends up in the Reference overload, which leaves a reference alone if it already has an
 * undo manager.
 */
using SelroLia.DOCs.Model.Undo;
using ResourceObject = SelroLia.DOCs.Model.Operations.Synchronization.SyncObject.SynchronizationResourceObject;
using SynchronizationObject = SelroLia.DOCs.Model.Operations.Synchronization.SyncObject.SynchronizationObject;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.ResourcesUsed;

namespace SelroLia.DOCs.Model.Operations.Synchronization
{
	public static class UndoSetters
	{
		public static void SetUndoManager(UndoManager undoManager, SynchronizationObject syncObj)
		{
			if (syncObj == null)
				return;
			// The linked and source elements are cast to ReferenceObject to reach their reference.
			SetUndoManager(undoManager, (ReferenceObject)syncObj.LinkedElement);
			SetUndoManager(undoManager, (ReferenceObject)syncObj.SourceElement);
			// Recursion climbs the parent chain and stops at an object that is its own parent.
			if (syncObj.Parent != syncObj)
				SetUndoManager(undoManager, syncObj.Parent);
		}

		public static void SetUndoManager(UndoManager undoManager, ResourceObject syncObj)
		{
			if (syncObj == null)
				return;
			SetUndoManager(undoManager, syncObj.Resource);
			// Path may be null; when present, each entry in it is handled.
			syncObj.Path?.ForEach(x => SetUndoManager(undoManager, x));
			if (syncObj.Parent != syncObj)
				SetUndoManager(undoManager, syncObj.Parent);
		}
		
		public static void SetUndoManager(UndoManager undoManager, ResourcesManager rManager)
		{
			SetUndoManager(undoManager, rManager.ProjectReference);
			SetUndoManager(undoManager, rManager.ResourcesReference);
			SetUndoManager(undoManager, rManager.RuReference);
		}

		public static void SetUndoManager(UndoManager undoManager, ReferenceObject ro)
		{
			SetUndoManager(undoManager, ro?.Reference);
		}
		
		public static void SetUndoManager(UndoManager undoManager, Reference reference)
		{
			// A null manager or reference is ignored, and an existing manager is never replaced,
			// so the first manager set on a reference stays.
			if (undoManager == null || reference == null || reference.UndoManager != null)
				return;
			undoManager.SetReference(reference);
		}
	}
}
