/*
 * Translates in both directions between StructureLogEventType values and action-name strings,
 * using two switch statements instead of a map. Adding an event type means adding a case to both
 * switches. A string or value that matches no case maps to Undefined or "Undefined". A null
 * actionName simply falls through to default, whereas DataLogActionNames throws on null.
 */
using SelroLia.DOCs.Data.Logging.StructureLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	public static class StructureLogActionNames
	{
		/// <summary>
		/// "Undefined" has no case in ToLoggedEventType, yet it still maps to Undefined through the
		/// default branch.
		/// </summary>
		public const string UndefinedName = "Undefined";

		public const string Create = "CREATE_REFERENCE";
		public const string Update = "UPDATE_REFERENCE";
		public const string Delete = "DELETE_REFERENCE";
		public const string Enable = "ENABLE_REFERENCE";
		public const string Disable = "DISABLE_REFERENCE";

		public const string CreateParameter = "CREATE_PARAMETER";
		public const string UpdateParameter = "UPDATE_PARAMETER";
		public const string DeleteParameter = "DELETE_PARAMETER";

		public const string CreateGroup = "CREATE_GROUP";
		public const string DeleteGroup = "DELETE_GROUP";

		/// <summary>
		/// "CREATE_LINK", "DELETE_LINK", "SET_ACCESS" and "CLEAR_ACCESS" have the same spelling in
		/// DataLogActionNames. The same string gives a different enum depending on which class is
		/// asked, so the caller must know which log the string came from.
		/// </summary>
		public const string CreateLink = "CREATE_LINK";
		public const string DeleteLink = "DELETE_LINK";

		public const string CreateClass = "CREATE_CLASS";
		public const string UpdateClass = "UPDATE_CLASS";
		public const string DeleteClass = "DELETE_CLASS";

		public const string SetAccess = "SET_ACCESS";
		public const string ClearAccess = "CLEAR_ACCESS";

		/// <summary>
		/// The match is exact and case-sensitive. For example "CREATE_REFERENCE" gives Create,
		/// while "create_reference" gives Undefined.
		/// </summary>
		public static StructureLogEventType ToLoggedEventType(string actionName)
		{
			switch (actionName)
			{
				case Create:              return StructureLogEventType.Create;
				case Update:              return StructureLogEventType.Update;
				case Delete:              return StructureLogEventType.Delete;
				case Enable:              return StructureLogEventType.Enable;
				case Disable:             return StructureLogEventType.Disable;
				case CreateParameter:     return StructureLogEventType.CreateParameter;
				case UpdateParameter:     return StructureLogEventType.UpdateParameter;
				case DeleteParameter:     return StructureLogEventType.DeleteParameter;
				case CreateClass:         return StructureLogEventType.CreateClass;
				case UpdateClass:         return StructureLogEventType.UpdateClass;
				case DeleteClass:         return StructureLogEventType.DeleteClass;
				case CreateGroup:         return StructureLogEventType.CreateGroup;
				case DeleteGroup:         return StructureLogEventType.DeleteGroup;
				case CreateLink:          return StructureLogEventType.CreateLink;
				case DeleteLink:          return StructureLogEventType.DeleteLink;
				case SetAccess:           return StructureLogEventType.SetAccess;
				case ClearAccess:         return StructureLogEventType.ClearAccess;
				default:                  return StructureLogEventType.Undefined;
			}
		}

		public static string FromLoggedEventType(StructureLogEventType loggedEventType)
		{
			switch (loggedEventType)
			{
				// Each case returns the same constant that ToLoggedEventType accepts, so every
				// value listed here survives a round trip unchanged.
				case StructureLogEventType.Create:    return Create;
				case StructureLogEventType.Update:    return Update;
				case StructureLogEventType.Delete:    return Delete;
				case StructureLogEventType.Enable:    return Enable;
				case StructureLogEventType.Disable:   return Disable;
				case StructureLogEventType.CreateParameter:    return CreateParameter;
				case StructureLogEventType.UpdateParameter:    return UpdateParameter;
				case StructureLogEventType.DeleteParameter:    return DeleteParameter;
				case StructureLogEventType.CreateClass:         return CreateClass;
				case StructureLogEventType.UpdateClass:         return UpdateClass;
				case StructureLogEventType.DeleteClass:         return DeleteClass;
				case StructureLogEventType.CreateGroup:        return CreateGroup;
				case StructureLogEventType.DeleteGroup:        return DeleteGroup;
				case StructureLogEventType.CreateLink:         return CreateLink;
				case StructureLogEventType.DeleteLink:         return DeleteLink;
				case StructureLogEventType.SetAccess:          return SetAccess;
				case StructureLogEventType.ClearAccess:        return ClearAccess;
				// Any event type without a case, including Undefined, comes back as "Undefined".
				default:                                       return UndefinedName;
			}
		}
	}
}
