/*
 * Gathers the master object and, recursively, every object reached through table one-to-many
 * links, depth first with each parent before its rows, and gives access to their process
 * parameters and parameter values. Values are read and written through the nearest object in the
 * master chain that implements ISupportVariableParameters. That object is found on first use and
 * cached.
 */
#nullable disable

using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.Processes.Parameters
{
	public sealed class ParameterEventManager
	{
		private ISupportVariableParameters _supportedRO;

		public ParameterEventManager(ReferenceObject masterObject)
		{
			MasterObject = masterObject ?? throw new ArgumentNullException(nameof(masterObject));
		}

		public ReferenceObject MasterObject { get; }

		public ISupportVariableParameters StateObject
		{
			// Resolved on first read and kept; FindSupportedRO throws if no object in the chain
			// supports variable parameters.
			get => _supportedRO ??= FindSupportedRO(MasterObject);
			private set => _supportedRO = value;
		}

		public List<ReferenceObject> GetObjects()
		{
			var objects = new List<ReferenceObject>();
			FindObjectsInTables(objects, MasterObject);

			return objects;
		}

		public bool FindObjects(Predicate<ReferenceObject> nextObject)
		{
			return FindObjectsInTables(nextObject, MasterObject);
		}

		public List<ProcessParameterInfo> GetParameters()
		{
			return ParametersProvider.GetParameters(GetObjects());
		}

		public bool HasParameters()
		{
			// Passes the short-circuiting FindObjects search rather than building the full object
			// list.
			return ParametersProvider.HasParameters(FindObjects);
		}

		public Dictionary<ReferenceObject, ICollection<ParameterValueCollection>> GetParameterValues()
		{
			var values = new Dictionary<ReferenceObject, ICollection<ParameterValueCollection>>();

			foreach (ReferenceObject referenceObject in GetObjects())
				values.Add(referenceObject, StateObject.GetParameterValues(referenceObject));

			return values;
		}

		public bool HasParameterValues()
		{
			// Stops at the first object that has at least one value set.
			return FindObjects(ro => StateObject.GetParameterValues(ro).Count > 0);
		}

		public bool? GetSupportManyValues(Guid parameterGuid)
		{
			// Only the master object's value sets for the given parameter count; the result is
			// null when there are none, otherwise true only if every one of them supports many
			// values.
			ParameterValueCollection[] parameterValueCollections = GetParameterValues().Where(p => p.Key == MasterObject).SelectMany(p => p.Value).Where(
				p => p.Parameter == parameterGuid).ToArray();

			return parameterValueCollections.Length == 0 ? null : parameterValueCollections.All(p => p.SupportManyValues);
		}

		public ParameterValueCollection SetParameterValue(ReferenceObject referenceObject, ProcessParameterInfo parameterInfo, ParameterValue value)
		{
			return StateObject.SetParameterValue(referenceObject, parameterInfo, value);
		}

		/// <summary>
		/// Adds the object before recursing, so the list is in depth-first pre-order: the master,
		/// then each table row followed by that row's own table rows.
		/// </summary>
		private void FindObjectsInTables(List<ReferenceObject> objects, ReferenceObject masterObject)
		{
			objects.Add(masterObject);

			foreach (OneToManyRelation relation in masterObject.Links.ToMany.Where(r => r.IsTableOneToMany))
				foreach (ReferenceObject referenceObject in relation.Objects)
					FindObjectsInTables(objects, referenceObject);
		}

		/// <summary>
		/// Returns as soon as the predicate accepts an object; later objects are not visited.
		/// </summary>
		private bool FindObjectsInTables(Predicate<ReferenceObject> nextObject, ReferenceObject masterObject)
		{
			if (nextObject(masterObject))
				return true;

			foreach (OneToManyRelation relation in masterObject.Links.ToMany.Where(r => r.IsTableOneToMany))
			{
				foreach (ReferenceObject referenceObject in relation.Objects)
				{
					if (FindObjectsInTables(nextObject, referenceObject))
						return true;
				}
			}

			return false;
		}

		private ISupportVariableParameters FindSupportedRO(ReferenceObject referenceObject)
		{
			if (_supportedRO != null)
				return StateObject;

			// The walk starts at the object itself, so the master counts when it implements the
			// interface; InvalidOperationException follows when the chain ends without one.
			while (referenceObject != null && !(referenceObject is ISupportVariableParameters))
				referenceObject = referenceObject.MasterObject;

			if (referenceObject == null)
				throw new InvalidOperationException();

			// Assigning through the setter caches the result for later StateObject reads.
			return StateObject = (ISupportVariableParameters)referenceObject;
		}
	}
}
