namespace SelroLia.DOCs.Model.Logging
{
	// Класс описания установки прав доступа на объекты.
	public class SetObjectAccessLogDescription : DataLogBaseLogDescription
	{
		/// <summary>
		/// Internal; the record and connection go to the base class unchanged.
		/// </summary>
		internal SetObjectAccessLogDescription(SetObjectAccessXmlDescription setObjectAccessXmlDescription, ServerConnection connection)
            : base(setObjectAccessXmlDescription, connection)
		{
		}
	}
}
