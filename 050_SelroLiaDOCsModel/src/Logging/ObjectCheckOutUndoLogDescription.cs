/*
 * Log entry for undoing an object checkout; it declares only a constructor and inherits all
 * behaviour from DataLogBaseLogDescription.
 */
namespace SelroLia.DOCs.Model.Logging
{
	// Класс описания отмены захвата объекта.
	public class ObjectCheckOutUndoLogDescription : DataLogBaseLogDescription
	{
		/// <summary>
		/// Only code inside this assembly can construct it; the XML description and connection go
		/// unchanged to the base.
		/// </summary>
		internal ObjectCheckOutUndoLogDescription(ObjectCheckOutUndoXmlDescription objectCheckOutUndoXmlDescription, ServerConnection connection)
            : base(objectCheckOutUndoXmlDescription, connection)
		{
		}
	}
}
