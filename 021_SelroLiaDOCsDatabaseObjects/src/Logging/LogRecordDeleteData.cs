using System;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	/// <summary>
	/// A class containing information about the object and the event that occurred and a set of parameters from the object at the time of deletion.
	/// </summary>
	internal class LogRecordDeleteData : LogRecordBaseData
	{
		/// <summary>
		/// User and host are taken from the session when the record is built.
		/// </summary>
		public LogRecordDeleteData(LogSession session, Guid guid, ObjectDeleteDescription description) : this(session.UserId, session.HostId, guid, description)
		{
		}
		
		public LogRecordDeleteData(int userId, int hostId, Guid guid, ObjectDeleteDescription description) : base(description)
		{
			UserId = userId;
			HostId = hostId;
			Guid = guid;
			// The record's action is copied from the description so the action column matches the
			// serialized text.
			Action = description.Action;
			Description = description;
		}
		
		public ObjectDeleteDescription Description { get; }

		public override string GetDump()
		{
			string baseDump = base.GetDump();
			string dump = $"Type: {GetType().Name}; " +
			              $"{nameof(ObjectDeleteDescription)}: {Description.GetDump()}";
			return $"{dump}{Environment.NewLine}Base dump: {baseDump}";
		}
	}
}
