/*
 * Describes one node in a tree of sync info for typical-group technology elements. Each node has
 * child Nodes, a path to its parent, and a settable SyncState and Level. It also has two factories
 * that create its variable data under a given parent, one of them using a references storage and a
 * save service.
 */
namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalVariableData
{
	using System;
	using System.Collections.Generic;

	using SelroLia.DOCs.Model.References;

	using SelroLia.Model.Technology.Common.Interfaces;

	public interface ITypicalGroupTechnologyElementSyncInfo
	{
		int OrderNumber { get; set; }

		Guid Guid { get; }

		string[] PathToParent { get; }

		ICollection<ITypicalGroupTechnologyElementSyncInfo> Nodes { get; }

		ISupportVariableData SupportVariableDataObject { get; }

		IVariableDataObject VariableData { get; set; }

		ICompositionObject Product { get; }

		SyncState State { get; set; }

		int Level { get; set; }

		IVariableDataObject CreateVariableData(IVariableDataObject parent);

		IVariableDataObject CreateVariableData(
			ReferencesStorage referencesStorage,
			IVariableDataObject parent,
			ISaveService saveService);
	}
}
