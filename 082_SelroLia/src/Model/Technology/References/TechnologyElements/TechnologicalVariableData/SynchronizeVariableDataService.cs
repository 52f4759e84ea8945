/*
 * Walks a sync tree breadth-first and applies each node's state to the variable data under a root
 * object. Nodes marked to add get new objects under their parent, nodes marked to delete are
 * queued for deletion, and ignored nodes keep their object. The save service is pulled once at the
 * end, and then the sort service orders kept and new objects by node order number.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.References;
using SelroLia.Model.Technology.References.TechnologyElements.TechnologicalVariableData;

namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalVariableData
{
	public class SynchronizeVariableDataService
	{
		public void SynchronizeVariableData(ITypicalGroupTechnologyElementSyncInfo tree,
			ITechnologicalProcessVariableData referenceObject, ISaveService saveService,
			ReferencesStorage referencesStorage, ISortService sortService)
		{
			if (tree == null)
				return;
			try
			{
				if (!referenceObject.Changing)
					referenceObject.BeginChanges();
				var orderDict = new Dictionary<IVariableDataObject, int>();
				saveService.Add(referenceObject);
				var queue = new Queue<(IVariableDataObject referenceObject, ITypicalGroupTechnologyElementSyncInfo tree)>();
				queue.Enqueue((referenceObject, tree));
				var list = new List<IVariableDataObject>();
				while (queue.Count > 0)
				{
					var element = queue.Dequeue();
					var parent = element.referenceObject;
					foreach (var child in element.tree.Nodes)
						switch (child.State)
						{
							case SyncState.NeedAdd:
								var variableDataReference = child.CreateVariableData(referencesStorage, parent, saveService);
								orderDict.Add(variableDataReference, child.OrderNumber);
								list.Add(variableDataReference);
								// Enqueuing the new object with its node lets that node's children
								// be created under it in a later pass.
								queue.Enqueue((variableDataReference, child));
								break;
							case SyncState.NeedDelete:
								saveService.AddToDelete(child.VariableData);
								break;
							case SyncState.Ignore:
								if (child.VariableData != null)
									orderDict.Add(child.VariableData, child.OrderNumber);
								queue.Enqueue((child.VariableData, child));
								break;
						}
				}

				saveService.Add(list);
				saveService.Pull();
				sortService.Sort(orderDict);
			}
			catch (Exception)
			{
				referenceObject.CancelChanges();
				// On any failure, including a duplicate key in orderDict, the root's changes are
				// cancelled and the exception is rethrown.
				throw;
			}
		}
	}
}
