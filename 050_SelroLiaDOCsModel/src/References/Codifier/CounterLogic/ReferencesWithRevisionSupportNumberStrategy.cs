/*
 * Gives all objects that share a logical object GUID the same number. On a cache miss it searches
 * the context object's reference for objects with the same LogicalObjectGuid. If more than one
 * object is found, it draws a single number and caches it under each found object's Guid, so later
 * calls for the other objects return it without drawing again. A lone object gets a fresh number
 * that is not cached. The cache belongs to the instance, so numbers are shared only across calls
 * on the same instance.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Codifier.CounterLogic
{
	using Search = SelroLia.DOCs.Model.Search;
	class ReferencesWithRevisionSupportNumberStrategy : IGetNumberStrategy
	{
		#region Fields
		/// <summary>
		/// Maps an object Guid to the number already given to its logical group.
		/// </summary>
		readonly IDictionary<Guid, string> _dictionary;
		#endregion

		public ReferencesWithRevisionSupportNumberStrategy()
		{
			_dictionary = new Dictionary<Guid, string>();
		}

		public string GetNumber(CodifierReferenceObject autoNumeratorReferenceObject, ReferenceObject contextReferenceObject)
		{
			string number;
			if (_dictionary.TryGetValue(contextReferenceObject.Guid, out number))
			{
				return number;
			}

			var info = contextReferenceObject.Reference.Connection.ReferenceCatalog.Find(contextReferenceObject.Reference.ParameterGroup.Guid);
			using (var filter = CreateFilter(contextReferenceObject.Reference, info, contextReferenceObject.SystemFields.LogicalObjectGuid))
			{
				var referenceObjects = contextReferenceObject.Reference.Find(filter);
				referenceObjects.Sort((left, right) => left.SystemFields.CreationDate.CompareTo(right.SystemFields.CreationDate));

				if (referenceObjects.Count > 1)
				{
					// Only one number is drawn for the whole group, however many objects it
					// contains.
					number = autoNumeratorReferenceObject.GetNextNumber(contextReferenceObject);
					foreach (var referenceObject in referenceObjects)
					{
						// An entry that is already cached keeps its earlier number.
						if (!_dictionary.ContainsKey(referenceObject.Guid))
						{
							_dictionary[referenceObject.Guid] = number;
						}
					}
					return number;
				}

				return autoNumeratorReferenceObject.GetNextNumber(contextReferenceObject);
			}
		}

		/// <summary>
		/// Builds a filter that matches objects whose LogicalObjectGuid system parameter equals
		/// logicalGuid; the caller disposes the returned filter.
		/// </summary>
		private static Model.Search.Filter CreateFilter(Reference reference, ReferenceInfo referenceInfo, Guid logicalGuid)
		{
			var filter = new Search.Filter(referenceInfo);
			using (var filterTerm = new Search.ReferenceObjectTerm(filter.Terms))
			{
				filterTerm.Path.AddParameter(reference.ParameterGroup[SystemParameterType.LogicalObjectGuid]);
				filterTerm.Operator = Search.ComparisonOperator.Equal;
				filterTerm.Value = logicalGuid;
				return filter;
			}
		}
	}
}
