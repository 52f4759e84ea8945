namespace SelroLia.DOCs.References.Styles
{
	/// <summary>
	/// Стиль метки на диаграмме.
	/// </summary>
	public class StyleLabelObject : StyleReferenceObject
	{
		internal StyleLabelObject(StylesReference reference)
			: base(reference)
		{
		}
	}
}
