/*
 * Gives access to structure-type records stored in one parameter group: by name, the default
 * ("base") record, or the full list. Name and default lookups each build a disposable filter with
 * a single equality term and run it through the inherited search methods. The list is the
 * inherited Objects collection, loaded on first request. The synchronous base type is found once
 * and cached, while the async variant queries on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.StructureTypes
{
	#nullable enable
	public class StructureTypesReference : SpecialReference<StructureTypesReferenceObject>
	{
		public static readonly Guid ReferenceId = SystemParameterGroups.StructureTypes;

		/// <summary>
		/// Lazy with its default thread-safety runs the query at most once per instance, and later
		/// reads return the cached result.
		/// </summary>
		private readonly Lazy<StructureTypesReferenceObject> _baseStructureType;

		/// <summary>
		/// The constructor is internal, so only this assembly can create factories.
		/// </summary>
		public new class Factory : SpecialReferenceFactory<StructureTypesReference, StructureTypesTypes>
		{
			public override Boolean IsStatic => true;

			public override StructureTypesReference CreateReference(ParameterGroup? masterGroup)
				=> new StructureTypesReference(masterGroup);

			public override StructureTypesTypes CreateClassTree(ParameterGroup? masterGroup)
				=> new StructureTypesTypes(masterGroup);

			internal Factory()
			{
			}
		}

		private StructureTypesReference(ParameterGroup? masterGroup)
			: base(masterGroup)
		{
			_baseStructureType = new Lazy<StructureTypesReferenceObject>(
					() =>
					{
						// Takes the first record whose IsDefault field equals true; the as cast
						// yields null when nothing matches or the object has another type.
						using var filter = CreateBaseStructureFilter(ParameterGroup);
						return Find(filter)
							.FirstOrDefault()
							as StructureTypesReferenceObject;
					});
		}

		public StructureTypesReferenceObject BaseStructureType => _baseStructureType.Value;

		public StructureTypesReferenceObject? this[String structureName] => Find(structureName);

		/// <summary>
		/// Returns the same Objects collection either way; Load runs only when its state is not
		/// Loaded.
		/// </summary>
		public IList<StructureTypesReferenceObject> AllStructureTypes
		{
			get
			{
				if (Objects.State == LoadState.Loaded)
					return Objects;

				Objects.Load();
				return Objects;
			}
		}

		/// <summary>
		/// Unlike BaseStructureType, this runs the default-record query on each call and caches
		/// nothing.
		/// </summary>
		public async ValueTask<StructureTypesReferenceObject?> GetBaseStructureTypeAsync(CancellationToken token = default)
		{
			using var filter = CreateBaseStructureFilter(ParameterGroup);
			return (await FindAsync(filter, token: token).ConfigureAwait(false))
				.FirstOrDefault()
				as StructureTypesReferenceObject;
		}

		public async ValueTask<IList<StructureTypesReferenceObject>> GetAllStructureTypesAsync(CancellationToken token = default)
		{
			if (Objects.State == LoadState.Loaded)
				return Objects;

			await Objects.LoadAsync(token).ConfigureAwait(false);
			return Objects;
		}

		/// <summary>
		/// Always throws NotSupportedException, whatever the argument.
		/// </summary>
		[Obsolete("Method is no longer in use due to structure types changes")]
		public StructureTypesReferenceObject? GetDefaultEditableStructureType(Guid designContextGuid)
			=> throw new NotSupportedException();

		public override StructureTypesReferenceObject? Find(String name)
		{
			using var filter = CreateFilterForFind(name);
			return FindOne(filter);
		}

		public override async ValueTask<StructureTypesReferenceObject?> FindAsync(String name, CancellationToken token = default)
		{
			using var filter = CreateFilterForFind(name);
			// The filter is disposed only after the search has completed.
			return await FindOneAsync(filter, token: token).ConfigureAwait(false);
		}

		/// <summary>
		/// Matches the Name field by exact equality with the given string.
		/// </summary>
		private Filter CreateFilterForFind(String name)
		{
			var nameParameterGuid = StructureTypesReferenceObject.FieldKeys.Name;

			var filter = new Filter(ParameterGroup);
			filter.Terms.AddTerm(ParameterGroup.Parameters.Find(nameParameterGuid), ComparisonOperator.Equal, name);
			return filter;
		}

		private static Filter CreateBaseStructureFilter(ParameterGroup referenceGroup)
		{
			var filter = new Filter(referenceGroup);
			filter.Terms.AddTerm(referenceGroup.Parameters.Find(StructureTypesReferenceObject.FieldKeys.IsDefault), ComparisonOperator.Equal, true);
			return filter;
		}

		public new StructureTypesTypes Classes => (StructureTypesTypes) base.Classes;

		/// <summary>
		/// Class objects that are not StructureTypesType give null; any other class gets a new
		/// object bound to this reference.
		/// </summary>
		protected override StructureTypesReferenceObject? CreateReferenceObjectForClass(ClassObject classObject)
		{
			if (!(classObject is StructureTypesType structureTypesType))
				return null;

			var temp = structureTypesType.IsStructureType;
			return new StructureTypesReferenceObject(this);
		}
	}
}
