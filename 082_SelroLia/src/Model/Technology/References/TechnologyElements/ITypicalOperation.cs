/*
 * A typical operation belonging to a TypicalProcess, with name and code. Its variable data sits in
 * a one-to-many table, which can be filled from TP variable data objects or have one removed.
 * ModifyOperation takes an action typed on this interface.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.Model.Technology.References.TechnologyElements.VariableData;

namespace SelroLia.Model.Technology.References.TechnologyElements
{
	public interface ITypicalOperation
	{
		TypicalProcess TypicalProcess { get; }
		OneToManyTable VariableData { get; }
		void CreateVariableData(IEnumerable<TPVariableDataObject> tpVariableData);
		void RemoveVariableData(TPVariableDataObject tpVariableData);
		void ModifyOperation(Action<ITypicalOperation> action);
		string Name { get; }
		string Code { get; }
    }
}
