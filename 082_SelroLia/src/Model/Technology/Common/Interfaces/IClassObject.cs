/*
 * Exposes a class object's Id and Guid, its relation parameter groups, lookup of a single relation
 * by Guid, and the wrapped core ClassObject.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.Model.Technology.Common.Interfaces
{
	public interface IClassObject
    {
		int Id { get; }
		Guid Guid { get; }
		IEnumerable<IParameterGroup> GetRelations();
		IParameterGroup FindRelation(Guid guid);
		ClassObject GetCoreObject();
    }
}
