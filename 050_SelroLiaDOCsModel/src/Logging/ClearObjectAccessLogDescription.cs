namespace SelroLia.DOCs.Model.Logging
{
	// Класс описания сброса прав доступа к объектам.
	public class ClearObjectAccessLogDescription : DataLogBaseLogDescription
	{
		/// <summary>
		/// Internal, so only this assembly creates it; it adds nothing beyond the base class.
		/// </summary>
		internal ClearObjectAccessLogDescription(ClearObjectAccessXmlDescription clearObjectAccessXmlDescription, ServerConnection connection)
            : base(clearObjectAccessXmlDescription, connection)
		{
		}
	}
}
