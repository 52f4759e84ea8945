/*
 * Log record for an object update, carrying user, host, object Guid and the update description,
 * whose Action the record copies. The session overload just takes UserId and HostId from the
 * session.
 */
using System;
using System.Linq;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	internal class LogRecordUpdateData : LogRecordBaseData
	{
		public LogRecordUpdateData ( LogSession session, Guid guid, ObjectUpdateDescription description )
			: this ( session.UserId, session.HostId, guid, description )
		{} 

		public LogRecordUpdateData ( int userId, int hostId, Guid guid, ObjectUpdateDescription description )
			: base ( description )
		{
			UserId       = userId;
			HostId       = hostId;
			Guid         = guid;
				      
			Action       = description.Action;
			Description  = description;
		}

		public override string GetDump()
		{
			var fromBaseDump = base.GetDump();
			var fromSelf = $"Type: {GetType().Name}; {nameof(ObjectUpdateDescription)}: {Description.GetDump()}";
			
			return $"{fromSelf}{Environment.NewLine}Base dump: {fromBaseDump}";
		}

		/// <summary>
		/// True when Description is null or both lists are null or empty; e.g. Parameters empty and
		/// Links null gives !false &amp;&amp; (null ?? true), which is true.
		/// </summary>
		public bool IsEmpty => (!Description?.Parameters?.Any( ) ?? true) && 
							   (!Description?.Links?.Any( )      ?? true);
		 
		public ObjectUpdateDescription Description { get; }
	}
}
