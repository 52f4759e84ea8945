/*
 * Carries the referenced group id, object id and desktop-support flag for a linked-object read;
 * only SupportDesktop is fixed after construction, and ClientViewId and ObjectVersion stay 0
 * unless set.
 */
namespace SelroLia.DOCs.DatabaseObjects.Logging.Readers
{
	internal sealed class LinkedObjectsReadParameters
	{
		public LinkedObjectsReadParameters ( int referenceId, bool supportDesktop, int objectId )
		{
			ReferenceId      = referenceId;
			SupportDesktop   = supportDesktop;
			ObjectId              = objectId;
		}

		public bool SupportDesktop { get; }
		public int  ReferenceId        { get; set; }
		public int  ObjectId           { get; set; }
		public int  ClientViewId       { get; set; }
		public int  ObjectVersion      { get; set; }
	}
}
