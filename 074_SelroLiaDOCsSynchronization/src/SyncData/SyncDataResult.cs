using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Synchronization.SyncData
{
	/// <summary>
	/// Outcome of a data-exchange run: the objects it created and the errors it met.
	/// </summary>
	public sealed class SyncDataResult
	{
		private readonly List<ReferenceObject> _resultObjects = new List<ReferenceObject>();
		private readonly List<string> _errors = new List<string>();

		public bool HasErrors => _errors.Count > 0;

		public IReadOnlyList<ReferenceObject> ResultObjects => _resultObjects;

		/// <summary>
		/// All error messages, one a line.
		/// </summary>
		public string GetFullErrorMessage()
		{
			return string.Join(Environment.NewLine, _errors);
		}

		/// <summary>
		/// The first object the run created, or null.
		/// </summary>
		public ReferenceObject GetResultReferenceObject()
		{
			return _resultObjects.FirstOrDefault();
		}

		internal void AddResultObject(ReferenceObject referenceObject)
		{
			_resultObjects.Add(referenceObject);
		}

		internal void AddError(string message)
		{
			_errors.Add(message);
		}
	}
}
