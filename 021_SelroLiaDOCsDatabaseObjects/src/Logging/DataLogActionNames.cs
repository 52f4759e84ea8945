/*
 * Translates in both directions between DataLogEventType values and the action-name strings
 * defined here. _eventTypeToName is the only hand-written map. _nameToEventType is built by
 * inverting it when the type initializes, so adding one pair to the first map covers both
 * directions. Lookups that miss fall back to Undefined or "Undefined" and do not throw. The
 * exception is a null action name, which TryGetValue rejects.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Data.Logging.DataLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	public static class DataLogActionNames
	{
		/// <summary>
		/// ToLoggedEventType compares these strings with the dictionary's default comparer, which
		/// is ordinal and case-sensitive. "update_object" or a changed spelling therefore comes
		/// back as Undefined.
		/// </summary>
		public const string Create = "CREATE_OBJECT";
		public const string Update = "UPDATE_OBJECT";
		public const string UpdateFromImport = "UPDATE_OBJECT_FROM_IMPORT";
		public const string Delete = "DELETE_OBJECT";

		public const string CheckinObject = "CHECKIN_OBJECT";
		public const string CheckoutObject = "CHECKOUT_OBJECT";
		public const string CheckoutUndoObject = "CHECKOUT_UNDO";

		public const string CreateLink = "CREATE_LINK";
		public const string AddToComposition = "ADD_TO_COMPOSITION";
		public const string RemoveFromComposition = "REMOVE_FROM_COMPOSITION";

		public const string UpdateLink = "UPDATE_LINK";
		public const string DeleteLink = "DELETE_LINK";

		public const string MoveToRecycleBin = "MOVE_TO_RECYCLEBIN";
		public const string DeleteFromRecycleBin = "DELETE_FROM_RECYCLEBIN";
		public const string RestoreFromRecycleBin = "RESTORE_FROM_RECYCLEBIN";

		public const string AddSignature = "ADD_SIGNATURE";
		public const string UpdateSignature = "UPDATE_SIGNATURE";
		public const string DeleteSignature = "DELETE_SIGNATURE";
		public const string SetSignature = "SET_SIGNATURE";
		public const string UpdateSignatureDate = "UPDATE_DATE_SIGNATURE";
		public const string CreateNewVersionOfSignature = "NEW_VERSION_SIGNATURE";

		public const string UpdateObjectStage = "UPDATE_OBJECT_STAGE";

		public const string SetAccess = "SET_ACCESS";
		public const string ClearAccess = "CLEAR_ACCESS";

		public const string ChangeOwner = "CHANGE_OWNER";

		public const string DeleteVersion = "DELETE_VERSION";

		/// <summary>
		/// Returned by FromLoggedEventType for any event type that has no entry in the map,
		/// including DataLogEventType.Undefined.
		/// </summary>
		public const string UndefinedName = "Undefined";

		/// <summary>
		/// Worked example of a round trip: FromLoggedEventType(Update) gives "UPDATE_OBJECT", and
		/// ToLoggedEventType("UPDATE_OBJECT") gives Update back. "Undefined" is not a key in the
		/// reverse map, but it still yields Undefined through the fallback.
		/// </summary>
		public static DataLogEventType ToLoggedEventType(string actionName)
		{
			// A null actionName makes TryGetValue throw ArgumentNullException. An unknown name
			// yields Undefined rather than failing.
			return _nameToEventType.TryGetValue(actionName, out var eventType) ? eventType : DataLogEventType.Undefined;
		}

		public static string FromLoggedEventType(DataLogEventType loggedEventType)
		{
			return _eventTypeToName.TryGetValue(loggedEventType, out var eventTypeName) ? eventTypeName : UndefinedName;
		}

		/// <summary>
		/// Each name must appear only once in this map. ToDictionary in the reverse map throws on a
		/// duplicate key, and that would fail the whole type's initialization.
		/// </summary>
		private static readonly Dictionary<DataLogEventType, string> _eventTypeToName = new Dictionary<DataLogEventType, string>
		{
			{
				DataLogEventType.Create,
				Create
			},
			{
				DataLogEventType.Update,
				Update
			},
			{
				DataLogEventType.Delete,
				Delete
			},
			{
				DataLogEventType.UpdateFromImport,
				UpdateFromImport
			},
			{
				DataLogEventType.CheckinObject,
				CheckinObject
			},
			{
				DataLogEventType.CheckoutObject,
				CheckoutObject
			},
			{
				DataLogEventType.CheckoutUndoObject,
				CheckoutUndoObject
			},
			{
				DataLogEventType.CreateLink,
				CreateLink
			},
			{
				DataLogEventType.UpdateLink,
				UpdateLink
			},
			{
				DataLogEventType.DeleteLink,
				DeleteLink
			},
			{
				DataLogEventType.MoveToRecycleBin,
				MoveToRecycleBin
			},
			{
				DataLogEventType.DeleteFromRecycleBin,
				DeleteFromRecycleBin
			},
			{
				DataLogEventType.RestoreFromRecycleBin,
				RestoreFromRecycleBin
			},
			{
				DataLogEventType.AddSignature,
				AddSignature
			},
			{
				DataLogEventType.UpdateSignature,
				UpdateSignature
			},
			{
				DataLogEventType.DeleteSignature,
				DeleteSignature
			},
			{
				DataLogEventType.SetSignature,
				SetSignature
			},
			{
				DataLogEventType.UpdateSignatureDate,
				UpdateSignatureDate
			},
			{
				DataLogEventType.CreateNewVersionOfSignature,
				CreateNewVersionOfSignature
			},
			{
				DataLogEventType.UpdateObjectStage,
				UpdateObjectStage
			},
			{
				DataLogEventType.SetAccess,
				SetAccess
			},
			{
				DataLogEventType.ClearAccess,
				ClearAccess
			},
			{
				DataLogEventType.ChangeOwner,
				ChangeOwner
			},
			{
				DataLogEventType.DeleteVersion,
				DeleteVersion
			},
			{
				DataLogEventType.AddToComposition,
				AddToComposition
			},
			{
				DataLogEventType.RemoveFromComposition,
				RemoveFromComposition
			}
		};

		/// <summary>
		/// Static fields initialize in textual order, so this line must stay below
		/// _eventTypeToName. If it ran first, ToDictionary would receive null and the type would
		/// fail to initialize.
		/// </summary>
		private static readonly Dictionary<string, DataLogEventType> _nameToEventType = _eventTypeToName.ToDictionary(k => k.Value, v => v.Key);
	}
}
