/*
 * Maps between the string codes stored for logged actions and the LoggedEventType enum. The eight
 * codes are also assigned to descriptions' Action property, for example by
 * ObjectMoveToRecycleBinDescription. ToLoggedEventType returns Undefined for null and for any
 * unknown code. FromLoggedEventType returns the text "Undefined" for any enum value without its
 * own code.
 */
namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    using SelroLia.DOCs.Data.Logging;

    /// <summary />
    public static class LogActionNames
    {
        /// <summary />
        public const string Create = "CREATE";

        /// <summary />
        public const string Update = "UPDATE";

        /// <summary />
        public const string Delete = "DELETE";

        /// <summary />
        public const string CreateLink = "CREATE_LINK";

        /// <summary />
        public const string UpdateLink = "UPDATE_LINK";

        /// <summary />
        public const string DeleteLink = "DELETE_LINK";

        /// <summary />
        public const string MoveToRecycleBin = "MOVE_TO_RECYCLEBIN";

        /// <summary />
        public const string RestoreFromRecycleBin = "RESTORE_FROM_RECYCLEBIN";

        /// <summary />
        public const string UndefinedName = "Undefined";

        /// <summary />
        public static LoggedEventType ToLoggedEventType(string actionName)
        {
            // Matching is exact and case-sensitive. Example: "CREATE_LINK" gives
            // LoggedEventType.CreateLink, while "create_link" or "Undefined" gives
            // LoggedEventType.Undefined, since UndefinedName has no case of its own.
            switch (actionName)
            {
                case Create:
                    return LoggedEventType.Create;
                case Update:
                    return LoggedEventType.Update;
                case Delete:
                    return LoggedEventType.Delete;
                case CreateLink:
                    return LoggedEventType.CreateLink;
                case UpdateLink:
                    return LoggedEventType.UpdateLink;
                case DeleteLink:
                    return LoggedEventType.DeleteLink;
                case MoveToRecycleBin:
                    return LoggedEventType.MoveToRecycleBin;
                case RestoreFromRecycleBin:
                    return LoggedEventType.RestoreFromRecycleBin;
                default:
                    return LoggedEventType.Undefined;
            }
        }

        /// <summary />
        public static string FromLoggedEventType(LoggedEventType loggedEventType)
        {
            // This is the inverse of the switch above for the eight named values; for example
            // LoggedEventType.Create maps back to "CREATE". A new action needs a case in both
            // switches, or it reads back as Undefined.
            switch (loggedEventType)
            {
                case LoggedEventType.Create:
                    return Create;
                case LoggedEventType.Update:
                    return Update;
                case LoggedEventType.Delete:
                    return Delete;
                case LoggedEventType.CreateLink:
                    return CreateLink;
                case LoggedEventType.UpdateLink:
                    return UpdateLink;
                case LoggedEventType.DeleteLink:
                    return DeleteLink;
                case LoggedEventType.MoveToRecycleBin:
                    return MoveToRecycleBin;
                case LoggedEventType.RestoreFromRecycleBin:
                    return RestoreFromRecycleBin;
                default:
                    return UndefinedName;
            }
        }
    }
}
