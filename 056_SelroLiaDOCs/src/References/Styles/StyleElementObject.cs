namespace SelroLia.DOCs.References.Styles
{
	/// <summary>
	/// Стиль элемента проекта на диаграмме (работы, контрольной точки, проекта).
	/// </summary>
	public class StyleElementObject : BaseStyleElementObject
	{
		internal StyleElementObject(StylesReference reference)
			: base(reference)
		{
		}
	}
}
