/*
 * A relation with a settable Guid that enumerates its related reference objects.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.Model.Technology.Common.Interfaces
{
	public interface IRelation
	{
		Guid Guid { get; set; }
		IEnumerable<IReferenceObject> GetObjects();
	}
}
