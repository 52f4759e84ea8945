/*
 * Creation log record. It takes user and host either from the session or as raw ids, along with
 * the object's GUID and the creation description, and copies the description's Action onto the
 * record.
 */
using System;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	/// <summary>
	/// Данные об объекте, произошедшем событии и набор параметров от объекта на момент создания события.
	/// </summary>
	internal class LogRecordAddData : LogRecordBaseData
	{
		public LogRecordAddData(LogSession session, Guid guid, ObjectCreateDescription description) : this(session.UserId, session.HostId, guid, description)
		{
		}
		
		public LogRecordAddData(int userId, int hostId, Guid guid, ObjectCreateDescription description) : base(description)
		{
			UserId = userId;
			HostId = hostId;
			Guid = guid;
			Action = description.Action;
			Description = description;
		}
		
		public ObjectCreateDescription Description { get; }

		/// <summary>
		/// The dump lists this type and the description's dump first, then the base record's dump.
		/// </summary>
		public override string GetDump()
		{
			string baseDump = base.GetDump();
			string dump = $"Type: {GetType().Name}; " +
			              $"{nameof(ObjectCreateDescription)}: {Description.GetDump()}";
			return $"{dump}{Environment.NewLine}Base dump: {baseDump}";
		}
	}
}
