/*
 * Log entry for an object owner change; it adds no members of its own, so everything comes from
 * DataLogBaseLogDescription.
 */
namespace SelroLia.DOCs.Model.Logging
{
	// Класс описания смены владельца объекта.
	public class ObjectChangeOwnerLogDescription : DataLogBaseLogDescription
	{
		/// <summary>
		/// Internal, so only this assembly creates it; both arguments pass straight to the base
		/// constructor.
		/// </summary>
		internal ObjectChangeOwnerLogDescription(ObjectChangeOwnerXmlDescription objectChangeOwnerXmlDescription, ServerConnection connection)
            : base(objectChangeOwnerXmlDescription, connection)
		{
		}
	}
}
