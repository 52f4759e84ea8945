/*
 * Lazily loads the used-resources, project-resources, inclusion-rules and unit references from one
 * storage and keeps them for reuse. It also finds the project resource record for a resource type
 * and source object, caches the inclusion rules of each project management type for a single rule
 * set, and reads a unit from an object's value along a path.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.InclusionRules;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.ProjectResources;
using SelroLia.DOCs.References.ResourcesUsed;

namespace SelroLia.DOCs.Model.Operations.Include
{
	public class ReferenceDataProvider
	{
		private ParameterInfo _resourceTypeParameter;

		private ResourcesUsedReference _resourcesUsedReference;
		private ProjectResourcesReference _projectResourcesReference;
		private InclusionRulesReference _inclusionRulesReference;
		private UnitReference _unitReference;

		private readonly ReferencesStorage _storage;
		/// <summary>
		/// Inclusion rule cache keyed by project management type Guid. A null type uses Guid.Empty.
		/// </summary>
		private readonly Dictionary<Guid, IEnumerable<InclusionRuleElement>> _dictionary;

		public Guid RuleSetId { get; }

		public ReferenceDataProvider(ReferencesStorage storage, Guid ruleSetId)
		{
			if (storage == null)
				throw new ArgumentNullException(nameof(storage));

			RuleSetId = ruleSetId;
			_storage = storage;
			_dictionary = new Dictionary<Guid, IEnumerable<InclusionRuleElement>>();
		}

		/// <summary>
		/// Each reference is fetched on first access. If the fetch or cast yields null, nothing is
		/// cached and the next access fetches again.
		/// </summary>
		public ResourcesUsedReference ResourcesUsedReference => _resourcesUsedReference ?? (_resourcesUsedReference = _storage.Get(ResourcesUsedReference.ReferenceId, true) as ResourcesUsedReference);

		public ProjectResourcesReference ProjectResourcesReference => _projectResourcesReference ?? (_projectResourcesReference = _storage.Get(ProjectResourcesReference.ReferenceId, true) as ProjectResourcesReference);

		public InclusionRulesReference InclusionRulesReference => _inclusionRulesReference ?? (_inclusionRulesReference = _storage.Get(InclusionRulesReference.ReferenceId, true) as InclusionRulesReference);

		public UnitReference UnitReference => _unitReference ?? (_unitReference = _storage.Connection.References.Units);

		public ProjectResourcesReferenceObject FindResource(ProjectResourcesType resourceType, ReferenceObject resourceObject)
		{
			// Returns null without querying when either argument is missing.
			if (resourceType == null || resourceObject == null)
				return null;

			// The class parameter of the project resources reference is looked up once and reused
			// for later searches.
			if (_resourceTypeParameter == null)
                _resourceTypeParameter = ProjectResourcesReference.ParameterGroup.OneToOneParameters.Find(SystemParameterType.Class);

			// The resource type's ResourceLink attribute holds the Guid of the one-to-one link
			// from a resource record to the object it stands for.
			var oneToOneLinkGroup = ProjectResourcesReference.ParameterGroup.OneToOneLinks.Find((Guid)resourceType.Attributes.ResourceLink.Value);
			using (var filter = new Filter(ProjectResourcesReference.ParameterGroup))
			{
                // The query matches records whose class equals the resource type and whose linked
                // object's identifier equals the source object's Guid. Only the first match is
                // returned, or null when there is none.
                filter.Terms.AddTerm(_resourceTypeParameter, ComparisonOperator.Equal, resourceType);

				var term = new ReferenceObjectTerm(filter.Terms);
				term.Path.AddGroup(oneToOneLinkGroup);
				term.Path.AddParameter(oneToOneLinkGroup.SlaveGroup.OneToOneParameters.Find(SystemParameterType.ObjectId));
				term.Operator = ComparisonOperator.Equal;
				term.Value = resourceObject.SystemFields.Guid;

				return ProjectResourcesReference.Find(filter).FirstOrDefault() as ProjectResourcesReferenceObject;
			}
		}

		public IEnumerable<InclusionRuleElement> GetInclusionRules(ProjectManagementType projectManagementType)
		{
			// A null type is cached under Guid.Empty, so all null-type calls share one entry.
			var key = projectManagementType != null ? projectManagementType.Guid : Guid.Empty;
			if (!_dictionary.TryGetValue(key, out IEnumerable<InclusionRuleElement> value))
			{
				// Only the first rule object for the type and RuleSetId is used. When none exists,
				// an empty sequence is cached, so types without rules are not queried again.
				var ruleObject = InclusionRulesReference.FindProjectElementRules(projectManagementType, RuleSetId).FirstOrDefault();
				value = ruleObject != null
					? ruleObject.GetRuleElements().AsEnumerable()
					: Enumerable.Empty<InclusionRuleElement>();

				_dictionary.Add(key, value);
			}

			return value;
		}

		public Unit GetUnit(DesktopObject sourceObject, ReferencePath path)
		{
			// A null path means no unit source, so the result is null.
			if (path == null)
				return null;

            // A parameter path stores the unit's Guid in the parameter value. An empty Guid means
            // no unit. Any other path must end at a reference object that is itself a Unit.
            if (path.CurrentItem.Type == PathItemType.Parameter)
            {
				var parameterObjectValue = sourceObject.GetObjectValue(path) as ParameterObjectValue;
                if (parameterObjectValue != null)
                {
					var unitGuid = parameterObjectValue.Parameter.GetGuid();
					return unitGuid == Guid.Empty ? null : UnitReference.Find(unitGuid);
                }
			}
			else
            {
				var referenceObjectValue = sourceObject.GetObjectValue(path) as ReferenceObjectValue;
				if (referenceObjectValue != null)
					return referenceObjectValue.Object as Unit;
			}
			return null;
		}
	}
}
