/*
 * Base contract for reference objects: identity, parent and class, and parameter access by Guid
 * through the indexer. Related objects are read or written through a parameter group, while
 * AddObject takes a relation Guid instead.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.References;

namespace SelroLia.Model.Technology.Common.Interfaces
{
	public interface IReferenceObject
	{
		IReferenceObject Parent { get; }
		IClassObject Class { get; }
		int Id { get; }
		Guid Guid { get; }
		string Name { get; }
		IParameter this[Guid parameterGuid] { get; }
		void AddObject(IReferenceObject referenceObject, Guid relationGuid);
		void SetObject(IParameterGroup pg, IReferenceObject referenceObject);
		IReferenceObject GetObject(IParameterGroup pg);
		IEnumerable<IReferenceObject> GetObjects(IParameterGroup pg);
		void SetParent(IReferenceObject parent);
		ReferenceObject GetCoreObject();
	}
}
