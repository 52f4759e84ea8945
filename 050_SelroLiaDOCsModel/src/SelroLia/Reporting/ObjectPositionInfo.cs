using System;

namespace SelroLia.Reporting
{
	/// <summary>
	/// The position a report gave an object under one hierarchy link; the context hands these back
	/// so the positions can be written to the links.
	/// </summary>
	[Serializable]
	public class ObjectPositionInfo : ObjectInfo
	{
		public ObjectPositionInfo()
		{
		}

		public ObjectPositionInfo(Int32 objectId, Guid parentLinkId, Int32 referenceId, Int32 position)
			: base(objectId, parentLinkId, referenceId)
		{
			Position = position;
		}

		public Int32 Position { get; set; }
	}
}
