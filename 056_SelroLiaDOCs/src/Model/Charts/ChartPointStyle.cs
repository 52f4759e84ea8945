namespace SelroLia.DOCs.Model.Charts
{
	/// <summary>
	/// Фигура метки на диаграмме (хранится в метке числом).
	/// </summary>
	public enum ChartPointStyle
	{
		Null = 0,
		ArrowDown,
		ArrowLeft,
		ArrowRight,
		ArrowUp,
		Cross,
		Circle,
		Clock,
		Diamon,
		Flag,
		Plus,
		Square,
		Star,
		TriangleDown,
		TriangleLeft,
		TriangleRight,
		TriangleUp
	}
}
