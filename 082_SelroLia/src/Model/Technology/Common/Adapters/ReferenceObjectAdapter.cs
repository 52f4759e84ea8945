/*
 * Wraps a core ReferenceObject behind IReferenceObject. Reads forward to the wrapped object, and
 * writes pass in the core objects taken from other adapters. Related objects come back as new
 * adapters on each access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.References;
using SelroLia.Model.Technology.Common.Interfaces;

namespace SelroLia.Model.Technology.Common.Adapters
{
	public class ReferenceObjectAdapter : IReferenceObject
	{
		private readonly ReferenceObject _referenceObject;

		public ReferenceObjectAdapter(ReferenceObject referenceObject)
		{
			// A null object is rejected here, so every member can use the wrapped object without
			// checks.
			_referenceObject = referenceObject ?? throw new ArgumentNullException(nameof(referenceObject));
		}

		public IReferenceObject Parent 
			=> _referenceObject.Parent == null ? null : new ReferenceObjectAdapter(_referenceObject.Parent);

		public IClassObject Class => new ClassObjectAdapter(_referenceObject.Class);

		public int Id => _referenceObject.Id;

		public Guid Guid => _referenceObject.Guid;

		/// <summary>
		/// Name is the wrapped object's ToString text; subclasses may override it.
		/// </summary>
		public virtual string Name => _referenceObject.ToString();

		public IParameter this[Guid parameterGuid] => new ParameterAdapter(_referenceObject[parameterGuid]);

		public void AddObject(IReferenceObject referenceObject, Guid relationGuid)
		{
			_referenceObject.AddLinkedObject(relationGuid, referenceObject.GetCoreObject());
		}

		public void SetObject(IParameterGroup pg, IReferenceObject referenceObject)
		{
			_referenceObject.SetLinkedObject(pg.GetCoreObject(), referenceObject.GetCoreObject());
		}

		public IReferenceObject GetObject(IParameterGroup pg)
		{
			var referenceObject = _referenceObject.GetObject(pg.GetCoreObject());
			// A missing linked object comes back as null rather than as an adapter around null,
			// which the constructor would reject.
			return referenceObject == null ? null : new ReferenceObjectAdapter(referenceObject);
		}

		public IEnumerable<IReferenceObject> GetObjects(IParameterGroup pg)
		{
			// The Select is deferred, so adapters are created only when the sequence is
			// enumerated, and afresh on each enumeration.
			return _referenceObject.GetObjects(pg.GetCoreObject()).Select(ro => new ReferenceObjectAdapter(ro));
		}

		public void SetParent(IReferenceObject parent)
		{
			_referenceObject.SetParent(parent.GetCoreObject());
		}

		public ReferenceObject GetCoreObject()
		{
			return _referenceObject;
		}
	}
}
