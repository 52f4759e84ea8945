using System.Linq;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.References.HighlightedDateTypes;

namespace SelroLia.DOCs.References.Styles
{
	/// <summary>
	/// Стиль выделенных дат: подходит типам выделенных дат, связанным со стилем (без связанных - всем).
	/// </summary>
	public class StyleHighlightedDateObject : StyleReferenceObject
	{
		internal StyleHighlightedDateObject(StylesReference reference)
			: base(reference)
		{
		}

		public ReferenceObjectCollection HighlightedDateTypes =>
			Links.ToMany[RelationKeys.StyleHighlightedDateHighlightedDateTypes].Objects;

		public bool Match(HighlightedDateType highlightedDateType)
		{
			var types = HighlightedDateTypes;
			return !types.Any() || types.Any(t => t.SystemFields.Guid == highlightedDateType.SystemFields.Guid);
		}
	}
}
