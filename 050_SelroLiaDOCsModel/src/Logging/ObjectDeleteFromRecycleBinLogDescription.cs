/*
 * Log entry for permanently deleting an object already in the recycle bin, a separate type from
 * plain deletion; all behaviour is inherited.
 */
namespace SelroLia.DOCs.Model.Logging
{
	// Класс описания окончательного удаления объекта, удаленного в корзину.
	public class ObjectDeleteFromRecycleBinLogDescription : DataLogBaseLogDescription
	{
		/// <summary>
		/// Internal constructor; it does no work itself and hands both arguments to
		/// DataLogBaseLogDescription.
		/// </summary>
		internal ObjectDeleteFromRecycleBinLogDescription(ObjectDeleteFromRecycleBinXmlDescription objectDeleteFromRecycleBinXmlDescription, ServerConnection connection)
            : base(objectDeleteFromRecycleBinXmlDescription, connection)
		{
		}
	}
}
