namespace SelroLia.DOCs.References.Styles
{
	/// <summary>
	/// Стиль диаграммы ресурсов.
	/// </summary>
	public class StyleChartObject : StyleReferenceObject
	{
		internal StyleChartObject(StylesReference reference)
			: base(reference)
		{
		}
	}
}
