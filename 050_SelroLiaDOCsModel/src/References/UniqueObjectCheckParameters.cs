/*
 * Holds the input and lazily derived output of a uniqueness check. The class and parameter values
 * are fixed and required at construction. CheckResult and the internal Reference are assigned
 * later, and ExistingObject looks up the conflicting object from them on first read.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Internal;

namespace SelroLia.DOCs.Model.References
{
	public sealed class UniqueObjectCheckParameters
	{
		/// <summary>
		/// Wrapped in a Tuple so that a lookup returning null is cached too; a null field means no
		/// lookup has run yet.
		/// </summary>
		private Tuple<ReferenceObject> _existingObject;
		
		public UniqueObjectCheckParameters(ClassObject classObject, IDictionary<Guid, object> values)
		{
			if (classObject == null)
			{
				throw new ArgumentNullException(nameof(classObject));
			}
			if (values == null)
			{
				throw new ArgumentNullException(nameof(values));
			}

			Class = classObject;
			Values = values;
		}

		public ClassObject Class { get; }
		
		public IDictionary<Guid, object> Values { get; }
		
		public UniqueIndexCheckResult CheckResult
		{
			get;
			internal set;
		}

		public ReferenceObject ExistingObject
		{
			get
			{
				// Nothing is looked up or cached before a result is set, so a read after
				// CheckResult is assigned still performs the lookup.
				if (CheckResult == null)
				{
					return null;
				}

				if (_existingObject == null)
				{
					var existingObject = ReferenceCheckUnique.FindExistingObject(Reference, CheckResult);
					_existingObject = Tuple.Create(existingObject);
				}
				
				return _existingObject.Item1;
			}
		}

		#region Internal

		internal Guid ObjectGuid { get; set; }

		internal Reference Reference { get; set; }

		#endregion
	}
}
