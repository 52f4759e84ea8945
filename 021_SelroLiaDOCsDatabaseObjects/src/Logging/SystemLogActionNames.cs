/*
 * Follows the same inverted-map pattern as DataLogActionNames, with a single pair, SetStageAccess.
 * Misses map to Undefined or "Undefined".
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Data.Logging.SystemLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	public static class SystemLogActionNames
	{
		public const string UndefinedName = "Undefined";
		public const string SetStageAccess = "SET_STAGE_ACCESS";

		public static SystemLogEventType ToLoggedEventType(string actionName)
		{
			// A null actionName makes TryGetValue throw ArgumentNullException. It is not mapped to
			// Undefined.
			return NameToEventType.TryGetValue(actionName, out var value) ? value : SystemLogEventType.Undefined;
		}

		public static string FromLoggedEventType(SystemLogEventType loggedEventType)
		{
			return EventTypeToName.TryGetValue(loggedEventType, out var value) ? value : UndefinedName;
		}

		private static readonly Dictionary<SystemLogEventType, string> EventTypeToName = new Dictionary<SystemLogEventType, string>
		{
			{
				SystemLogEventType.SetStageAccess,
				SetStageAccess
			}
		};

		/// <summary>
		/// This field must stay below EventTypeToName because static fields initialize in textual
		/// order.
		/// </summary>
		private static readonly Dictionary<string, SystemLogEventType> NameToEventType = EventTypeToName.ToDictionary(k => k.Value, v => v.Key);
	}
}
