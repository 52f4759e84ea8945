using System;

namespace SelroLia.Reporting
{
	/// <summary>
	/// One object a report is generated for, kept by ids so the context can cross to the preview
	/// process: the object, the hierarchy link it was chosen under (Guid.Empty for none) and its
	/// reference.
	/// </summary>
	[Serializable]
	public class ObjectInfo
	{
		public ObjectInfo()
		{
		}

		public ObjectInfo(Int32 objectId, Guid parentLinkId, Int32 referenceId)
		{
			ObjectId = objectId;
			ParentLinkId = parentLinkId;
			ReferenceId = referenceId;
		}

		public Int32 ObjectId { get; set; }

		public Guid ParentLinkId { get; set; }

		public Int32 ReferenceId { get; set; }
	}
}
