namespace SelroLia.DOCs.Model.Schemes.Scheme
{
	/// <summary>
	/// Вид линии соединителя.
	/// </summary>
	public enum ConnectorType
	{
		Polyline,
	}
}
