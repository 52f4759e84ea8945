/*
 * Holds one applied update action, identified by GUID and name, together with its row and
 * update-history keys, its apply date and a comment.
 */
using System;
using System.Diagnostics;

namespace SelroLia.DOCs.DatabaseObjects.Queries.DatabaseObjects
{
	/// <summary>
	/// Класс, описывающий применение обновление
	/// </summary>
	[DebuggerDisplay( "Update applied: Guid={UpdateActionGuid}; Name={UpdateName}" )]
	public sealed class UpdateActionsAppliedRecord
	{
		public UpdateActionsAppliedRecord( Guid updateActionGuid, string updateName )
		{
			UpdateActionGuid = updateActionGuid;
			UpdateName       = updateName;
		}

		public int PK { get; set; }

		public int UpdatesHistoryPK { get; set; }

		public Guid UpdateActionGuid { get; set; }
		public string UpdateName { get; set; }
		/// <summary>
		/// ApplyDate defaults to the UTC time at construction, and UpdateComment defaults to an
		/// empty string rather than null.
		/// </summary>
		public DateTime ApplyDate { get; set; } = DateTime.UtcNow;
		public string UpdateComment { get; set; } = string.Empty;
	}
}
