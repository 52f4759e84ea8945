/*
 * Declares two table names and one field list for the process log, plus the data-contract event
 * kinds a process task can record.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace SelroLia.DOCs.Data.Logging
{
	#region Таблица Логов

	public static class ProcessLogNames
	{
		public const string TableName = "Logs";
		/// <summary>
		/// The class holds two table names, Logs and UpdateLogs, but only one Fields enum.
		/// </summary>
		public const string UpdateTableName = "UpdateLogs";

		public enum Fields
		{
			PK,
			Task,
			StartDate,
			EndDate,
			Process,
			MainProcess,
			ActiveAction,
			ParentActiveAction,
			Procedure,
			State,
			Transition,
			Event,
			ThreadId,
			ThreadCount,
			TaskCount,
			Result
		}
	}

	/// <summary>
	/// No member sets a value, so numbering follows declaration order: Unknown is 0, Run is 1, and
	/// so on up to RegisterPredefinedExecutor at 16; inserting a member shifts every later number.
	/// </summary>
	[DataContract]
	public enum ProcessTaskEvent
	{
		[EnumMember]
		Unknown,
		[EnumMember]
		Run,
		[EnumMember]
		Pause,
		[EnumMember]
		Resume,
		[EnumMember]
		Complete,
		[EnumMember]
		Terminate,
		[EnumMember]
		Exception,
		[EnumMember]
		StateEnter,
		[EnumMember]
		StateExit,
		[EnumMember]
		Transition,
		[EnumMember]
		ChangeProcess,
		[EnumMember]
		ChangeActionAction,
		[EnumMember]
		ChangeMailTask,
		[EnumMember]
		ChangeAssignment,
		[EnumMember]
		RegisterExecutor,
		[EnumMember]
		RegisterObjects,
		[EnumMember]
		RegisterPredefinedExecutor,		
	}
	#endregion
}
