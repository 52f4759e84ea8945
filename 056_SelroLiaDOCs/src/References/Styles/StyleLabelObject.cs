using System.Collections.Generic;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.References.Labels;

namespace SelroLia.DOCs.References.Styles
{
	/// <summary>
	/// Стиль меток: подходит меткам, которые проходят его фильтр (без фильтра - всем).
	/// </summary>
	public class StyleLabelObject : StyleReferenceObject
	{
		private Filter _filter;

		internal StyleLabelObject(StylesReference reference)
			: base(reference)
		{
		}

		public StringParameter FilterTerms => (StringParameter)this[FieldKeys.FilterTerms];

		public bool Match(LabelObject label)
		{
			var filter = GetFilter();
			return filter == null || filter.Match(label);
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
