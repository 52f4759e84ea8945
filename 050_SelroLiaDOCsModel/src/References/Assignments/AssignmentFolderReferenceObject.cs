/*
 * Represents a saved-search folder of assignments whose stored filter text is combined with the
 * filters of all its search-folder ancestors, plus the loader that turns that filter into load
 * settings. Objects lazily builds a collection backed by SearchFolderObjectsLoader, and that
 * loader asks the folder for its merged filter each time its Filter is read. The loader then
 * narrows the result to assignments linked to the nearest manual-folder ancestor, validates the
 * filter and converts it. Parameter creation swaps in a custom boolean parameter whose read-only
 * state depends on the owning folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Assignments;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.References.Assignments
{
	/// <summary>
	/// Тип, описывающий сохраненный запрос
	/// </summary>
	public class SearchAssignmentFolderReferenceObject : AssignmentFolderReferenceObject
	{
		/// <summary>
		/// Cached collection, created on the first Objects read and reused after that.
		/// </summary>
		private ReferenceObjectCollection _loader;

		internal SearchAssignmentFolderReferenceObject(AssignmentFolderReference reference)
			: base(reference)
		{

		}

		/// <summary>
		/// Запросит объекты папки
		/// </summary>
		public ReferenceObjectCollection Objects
		{
			get
			{
				// While IsAdded is set and nothing is cached yet, no collection is built and the
				// getter returns null.
				if (_loader == null && !IsAdded)
				{
					// The loader is rooted at the root of a new AssignmentReference on the same
					// connection. It receives this folder so it can request the merged filter at
					// load time.
					_loader = new ReferenceObjectCollection(new SearchFolderObjectsLoader(new AssignmentReference(Reference.Connection).Root, this));
				}

				return _loader;
			}
		}

		public Filter GetSearchFilter()
		{
			// Parents are loaded recursively first, so that the Parent chain walked by the
			// recursion below is available.
			Reference.RecursiveLoad(new[] { this }, RelationLoadSettings.RecursiveLoadDirection.Parents);

			var filter = SelroLia.DOCs.Model.Search.Filter.Deserialize(Filter.GetString(), Reference.Connection);
			// Each search-folder ancestor returns its own already merged filter, so the result
			// covers the whole chain. A parent of any other type ends the recursion.
			var baseFilter = Parent is SearchAssignmentFolderReferenceObject searchFolderReferenceObject
				? searchFolderReferenceObject.GetSearchFilter()
				: null;
			{
				// A missing or empty base filter adds nothing, so it is disposed and this folder's
				// own filter is returned, which may itself be null.
				if (baseFilter == null || baseFilter.Terms.Count == 0)
				{
					baseFilter?.Dispose();
					return filter;
				}

				// The base filter is handed back as is, and the caller then owns it.
				if (filter == null)
				{
					return baseFilter;
				}

				// This folder's own terms are grouped together before the base group is appended
				// beside them.
				filter.Terms.GroupTerms(filter.Terms.ToArray());
				// Base variables whose names are absent here are cloned in. On a name clash with a
				// different type, the base terms get that variable replaced by its value, so the
				// own variable keeps the name.
				foreach (var baseFilterVariable in baseFilter.Variables)
				{
					var newVariable = baseFilterVariable.Clone();
					var exsistsVariable = filter.Variables.Find(newVariable.Name);
					if (exsistsVariable == null)
					{
						filter.Variables.Add(newVariable);
					}
					else if (exsistsVariable.Type != newVariable.Type)
					{
						baseFilter.Terms.ReplaceVariableByValue(baseFilterVariable.Name);
					}
				}

				// Base terms are cloned into this filter and joined with And, giving own
				// conditions AND inherited conditions.
				var group = baseFilter.Terms.Clone(filter);

				group.LogicalOperator = LogicalOperator.And;
				filter.Terms.Add(group);

				// The base filter is no longer needed after cloning, while the returned filter
				// belongs to the caller.
				baseFilter.Dispose();
				return filter;
			}
		}

		protected override ReferenceObjectParameters CreateParameters()
		{
			return new SearchAssignmentFolderParams(this);
		}

		public new class FieldKeys
		{
			public static readonly Guid Filter = new Guid("922ff3f8-8378-49d9-811e-8f52ff453524");
			public static readonly Guid ParamSearchFolder = new Guid("ef7f1b45-e9ff-4827-b2cf-8dbbb5bac3a2");
			public static readonly Guid IsCreatedByParameter = new Guid("1ca74ac7-ed4a-468e-b461-90125a3943b7");
		}

		private class SearchAssignmentFolderParams : ReferenceObjectParameters
		{
			public SearchAssignmentFolderParams(ReferenceObject owner)
				: base(owner)
			{
			}

			protected override SelroLia.DOCs.Model.Parameters.Parameter CreateParameter(SelroLia.DOCs.Model.Structure.ParameterInfo info)
			{
				// Only the IsCreatedByParameter field gets the custom parameter type; every other
				// field uses the base creation.
				if (info?.Guid == FieldKeys.IsCreatedByParameter)
				{
					return new IsCreatedByParamParameter(this, info);
				}
				else
				{
					return base.CreateParameter(info);
				}
			}
		}

		private sealed class IsCreatedByParamParameter : BooleanParameter
		{
			public IsCreatedByParamParameter(ParameterCollection owner, Structure.ParameterInfo info)
				: base(owner, info)
			{
			}

			public override bool IsReadOnly
			{
				get
				{
					var owner = (SearchAssignmentFolderReferenceObject)Owner.Owner;
					// The parameter is editable when the folder is new and auto-created, when its
					// value is already true, or when it was already modified. For example, a saved
					// folder with value false and no changes gives isEnabled false, so the
					// parameter is read-only.
					var isEnabled = owner.IsNew && owner.IsAutoCreated || Value || IsModified;
					return base.IsReadOnly || !isEnabled;
				}
			}
		}

		public StringParameter Filter => (StringParameter)this[FieldKeys.Filter];

		public StringParameter ParamSearchFolder => (StringParameter)this[FieldKeys.ParamSearchFolder];
		public BooleanParameter IsCreatedByParameter => (BooleanParameter)this[FieldKeys.IsCreatedByParameter];
		
		/// <summary>
		/// In-memory flag read by the IsCreatedByParameter read-only rule; it is not backed by a
		/// parameter.
		/// </summary>
		public bool IsAutoCreated { get; set; }
		
	}
}

namespace SelroLia.DOCs.Model.Internal.Loaders
{
	internal class SearchFolderObjectsLoader : ObjectLoader
	{
		private readonly SearchAssignmentFolderReferenceObject _folder;

		public SearchFolderObjectsLoader(ReferenceObject @object, SearchAssignmentFolderReferenceObject folder)
			: base(@object, null, true)
		{
			this._folder = folder;
		}

		public override Data.Search.LoadSettingsFilter Filter
		{
			get
			{
				// The merged filter is disposed when the getter exits, so the load-settings filter
				// is built inside the using block.
				using (var filter = _folder.GetSearchFilter())
				{
					if (filter == null)
					{
						return null;
					}

					var parentFolder = _folder.Parent;
					var parentIds = new List<int>();

					// The walk stops at the first manual-folder ancestor. An empty manual folder,
					// or no manual ancestor at all, adds no restriction.
					while (parentFolder != null)
					{
						var manualFolder = parentFolder as ManualAssignmentFolderReferenceObject;

						if (manualFolder != null)
						{
							var assignments = manualFolder.LinkedAssignments;

							if (!assignments.Any())
								break;

							parentIds.AddRange(assignments.Select(a => a.Id));
							break;
						}

						parentFolder = parentFolder.Parent;
					}

					if (parentIds.Count > 0)
					{
						// Adds an ObjectId IsOneOf term merged with And. For example, linked IDs 5
						// and 9 keep only objects with Id 5 or 9.
						using (var additionalFilter = new Filter(filter.MasterGroup))
						{
							additionalFilter.Terms.AddTerm(filter.MasterGroup[Model.Structure.SystemParameterType.ObjectId], ComparisonOperator.IsOneOf, parentIds);
							filter.Merge(additionalFilter, LogicalOperator.And);
						}
					}

					// The same macro context is used for both validation and conversion.
					var macroContext = new MacroContext(filter.MasterGroup);

					filter.Validate(macroContext);

					return filter.ToLoadSettingsFilter(macroContext);
				}
			}
		}
	}
}
