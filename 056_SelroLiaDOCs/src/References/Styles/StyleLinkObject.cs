using System.Collections.Generic;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.References.StyleSets;

namespace SelroLia.DOCs.References.Styles
{
	/// <summary>
	/// Стиль связей: подходит связи с задержкой, если стиль для связей с задержкой, связи с проекцией
	/// контрольной точки, если стиль для них, и прошедшей его фильтр (без фильтра - любой).
	/// </summary>
	public class StyleLinkObject : StyleReferenceObject
	{
		private Filter _filter;

		internal StyleLinkObject(StylesReference reference)
			: base(reference)
		{
		}

		public StringParameter FilterTerms => (StringParameter)this[FieldKeys.FilterTerms];

		public BooleanParameter UseDelay => (BooleanParameter)this[FieldKeys.UseDelay];

		public BooleanParameter ConnectedWithControlPointProjection => (BooleanParameter)this[FieldKeys.ConnectedWithControlPointProjection];

		public bool Match(IDependency dependency, bool isConnectedWithControlPointProjection, AdditionalStyleSelectionInfo additionalStyleSelectionInfo)
		{
			if (UseDelay.Value && !dependency.UseDelay)
				return false;

			if (ConnectedWithControlPointProjection.Value != isConnectedWithControlPointProjection)
				return false;

			var filter = GetFilter();
			return filter == null || filter.Match(dependency);
		}

		/// <summary>
		/// Пути фильтра стиля (по ним набор стилей узнаёт, что загружать для подбора).
		/// </summary>
		public IEnumerable<ReferencePath> GetPathInStyleMatching()
		{
			var filter = GetFilter();
			return filter == null ? new ReferencePath[0] : filter.GetReferencePaths();
		}

		private Filter GetFilter()
		{
			if (_filter == null && FilterTerms.Value.IsNotNullOrWhiteSpace())
				_filter = Filter.Deserialize(FilterTerms, Reference.Connection);

			return _filter;
		}

		protected override void OnReloadObject(bool throwOnError, bool lockObject)
		{
			_filter = null;
			base.OnReloadObject(throwOnError, lockObject);
		}
	}
}
