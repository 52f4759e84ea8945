/*
 * Log entry for deleting an object; apart from its constructor it adds nothing to
 * DataLogBaseLogDescription.
 */
namespace SelroLia.DOCs.Model.Logging
{
	// Класс описания удаления объекта.
	public class ObjectDeleteLogDescription : DataLogBaseLogDescription
	{
		/// <summary>
		/// Creatable only within this assembly; it forwards both arguments unchanged to the base.
		/// </summary>
		internal ObjectDeleteLogDescription(ObjectDeleteXmlDescription objectDeleteXmlDescription, ServerConnection connection)
            : base(objectDeleteXmlDescription, connection)
		{
		}
	}
}
