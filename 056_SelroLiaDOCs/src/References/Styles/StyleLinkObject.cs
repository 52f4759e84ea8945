namespace SelroLia.DOCs.References.Styles
{
	/// <summary>
	/// Стиль связи (зависимости) на диаграмме.
	/// </summary>
	public class StyleLinkObject : StyleReferenceObject
	{
		internal StyleLinkObject(StylesReference reference)
			: base(reference)
		{
		}
	}
}
