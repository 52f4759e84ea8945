/*
 * Holds the load options gathered for one reference: offset, count, children-only flag, sort
 * fields and a filter that picks the root object. Root-object terms accumulate into a filter
 * created on demand. GetRootObject and its async counterpart run that filter, take the first hit
 * and cache it, so later calls return the cached object even when a different reference is passed.
 * Dispose releases only the filter.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Model.References;
using static SelroLia.DOCs.Model.References.LoadSettings;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Search.Path.LoadOptions
{
	public sealed class LoadOptionsParameters : IDisposable
    {
		private readonly ReferenceInfo _referenceInfo;
		private readonly System.Collections.Generic.List<SortField> _sortFields = new();
		private Filter _rootObjectFilter;
		private ReferenceObject _rootObject;

        internal LoadOptionsParameters(ReferenceInfo referenceInfo)
        {
            _referenceInfo = referenceInfo ??
                throw new ArgumentNullException(nameof(referenceInfo));
        }

		public ReferenceObject GetRootObject(Reference reference = null)
		{
			if (_rootObjectFilter == null)
				return null;

			if (_rootObject == null)
			{
				// Without a caller-supplied reference, a new one is created from the stored
				// reference info.
				if (reference == null)
					reference = _referenceInfo.CreateReference();

				// The scope returned by ClearAndHoldUseConfigurationSettings is disposed right
				// after the search, so it covers only this lookup.
				using (reference.ClearAndHoldUseConfigurationSettings())
				{
					// At most one object is requested; when nothing matches, _rootObject stays
					// null and the search runs again on the next call.
					_rootObject = reference.Find(_rootObjectFilter, 1).FirstOrDefault();
				}
			}

			return _rootObject;
		}

		public async ValueTask<ReferenceObject> GetRootObjectAsync(Reference reference = null, CancellationToken token = default)
		{
			if (_rootObjectFilter == null)
				return null;

			if (_rootObject == null)
			{
				if (reference == null)
					reference = await _referenceInfo.CreateReferenceAsync(token).ConfigureAwait(false);

				using (reference.ClearAndHoldUseConfigurationSettings())
				{
					var result = await reference.FindAsync(_rootObjectFilter, 1, token: token).ConfigureAwait(false);
					_rootObject = result.FirstOrDefault();
				}
			}

			return _rootObject;
		}

		public Int32? Offset { get; internal set; }

		public Int32? Count { get; internal set; }

		public Boolean? OnlyChildrenObjects { get; internal set; }

		public Boolean HasRootObjectFilter => _rootObjectFilter != null;

		public ReadOnlyCollection<SortField> SortFields => _sortFields.AsReadOnly();

		public Boolean HasSortFields => _sortFields.Count > 0;

        internal void AddRootObjectTerm(ReferenceObjectTerm term)
        {
            if (term == null)
                throw new ArgumentNullException(nameof(term));

            // The filter appears with the first term, so until then HasRootObjectFilter is false
            // and GetRootObject returns null; later terms join the same filter.
            _rootObjectFilter ??= new Filter(_referenceInfo);
            _rootObjectFilter.Terms.Add(term);
        }

		internal void AddSortField(ParameterInfo parameter, SortOrder order)
		{
			if (parameter == null)
				throw new ArgumentNullException(nameof(parameter));

			// Fields keep the order of the calls, and a parameter added twice is kept twice.
			_sortFields.Add(new SortField(null, parameter, order));
		}

		public override String ToString() => _referenceInfo.Name;

		public void Dispose()
		{
			_rootObjectFilter?.Dispose();

			GC.SuppressFinalize(this);
		}
    }
}
