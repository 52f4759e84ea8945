namespace SelroLia.DOCs.References.Styles
{
	/// <summary>
	/// Стиль выделенной даты на диаграмме.
	/// </summary>
	public class StyleHighlightedDateObject : StyleReferenceObject
	{
		internal StyleHighlightedDateObject(StylesReference reference)
			: base(reference)
		{
		}
	}
}
