namespace SelroLia.DOCs.References.Styles
{
	/// <summary>
	/// Numbers are set explicitly, zero being Plan.
	/// </summary>
	public enum VisualType
	{
		Plan = 0,
		Fact = 1,
		Percent = 2,
		ExpectedEnd = 3,
		Delay = 4,
		Compare = 5,
		CustomExpectedFact = 6,
		PlanFootnote = 7,
		// Основной прямоугольник элемента дорожной карты (StyleRoadMapElementObject)
		MainRectangle = 8
	}
}
