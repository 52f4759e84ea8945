namespace SelroLia.DOCs.Model.Configuration
{
	/// <summary>
	/// A configuration of the web client.
	/// </summary>
	public class WebConfiguration : BaseConfiguration
	{
		internal WebConfiguration(ServerConnection connection, Data.ClientConfiguration source)
			: base(connection, source)
		{
		}
	}
}
