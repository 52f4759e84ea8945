/*
 * Maps each MdiType window kind to its caption, icon, required access command and whether it
 * belongs to administration. The four extension methods are independent switches with no shared
 * state, and each covers a different set of enum values. They fall back differently: a caption
 * falls back to EnumToString, an icon to null, the access command to null for every type but
 * ServerTasks, and the administration check to false. A new MdiType value therefore has to be
 * checked against each switch separately, since none of them fails on a value it does not list.
 */
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Access;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Configuration
{
    public static class MdiTypeExtension
    {
        /// <summary>
        /// Returns a localized caption from the Texts resources. Unknown gets its own text here
        /// rather than the generic fallback at the end. Captions are not unique per type: Calendar
        /// and NewCalendar both yield CalendarText.
        /// </summary>
        public static string GetText( this MdiType mdiType )
        {
            switch( mdiType )
            {
                case MdiType.AccessGroups:
                    return Texts.AccessTypeWindowCaption;

                case MdiType.Workflow:
                    return Texts.BusinessProcessesText;

                case MdiType.Desktop:
                    return Texts.ChangeListText;

                case MdiType.History:
                    return Texts.HistoryText;

                case MdiType.RecycleBin:
                    return Texts.RecycleBinText;

                case MdiType.Reference:
                    return Texts.Reference;

                case MdiType.ReferenceManagement:
                    return Texts.ReferenceBuilderText;

                case MdiType.ReferencePrototype:
                    return Texts.ReferencePrototypeModeText;

                case MdiType.WorkingPage:
                    return Texts.WorkPageText;

                case MdiType.SignatureTypes:
                    return Texts.SignatureTypesText;

                case MdiType.Search:
                    return Texts.SearchText;

                case MdiType.ObjectsSearch:
                    return Texts.ObjectsSearchText;

                case MdiType.ConnectedUsers:
                    return Texts.ConnectedUsers;

                case MdiType.Calendar:
                    return Texts.CalendarText;

                // NewCalendar shares the Calendar caption, so windows of these two kinds cannot be
                // told apart by caption alone.
                case MdiType.NewCalendar:
                    return Texts.CalendarText;

                case MdiType.DesignContextChanges:
                    return Texts.ContextChangesText;

                case MdiType.Stages:
                    return Texts.Stages;

                case MdiType.ReferenceObjectProperty:
                    return Texts.WindowObjectPropertyText;

                case MdiType.ReferenceObjectPrototypeProperty:
                    return Texts.WindowObjectPropertyPrototypeModeText;

                case MdiType.NomenclatureComparing:
                    return Texts.CompositionsComparison;

                case MdiType.ObjectRelations:
                    return Texts.ObjectRelationsMenuCaption;

                case MdiType.ServerTasks:
                    return Texts.ServerTasksMainMenuCaption;

                case MdiType.Configurations:
                    return Texts.SystemConfigurationsText;

                case MdiType.Tasks:
                    return Texts.TasksText;

                case MdiType.Mail:
                    return Texts.MailsText;

                case MdiType.WorkflowProgress:
                    return Texts.WorkflowProgressPageControlText;
                    
                case MdiType.Licenses:
                    return Texts.Licenses;

                case MdiType.Reminders:
                    return Texts.Reminders;

                case MdiType.ServerEventHandlers:
                    return Texts.ReferenceEvents;

                case MdiType.MailSettings:
                    return Texts.MailAccounts;

                case MdiType.MailAndTasks:
                    return Texts.Mail;

                case MdiType.AssignmentsTree:
                    return Texts.TaskTreeText;

                case MdiType.ServerEventSubscriptions:
                    return Texts.ServerEventSubscriptions;

                case MdiType.FilesHistory:
                    return Texts.FilesDownloadHistory;

                // ProcessMonitor, SystemLog and FileServer have captions here. SystemLog and
                // FileServer have no icon case in GetIcon, so their icon comes back null.
                case MdiType.ProcessMonitor:
                    return Texts.ProcessMonitorText;
                case MdiType.SystemLog:
                    return Texts.SystemLog;
                case MdiType.FileServer:
                    return Texts.FileServerList;
                    
                // Unknown has an explicit caption, while GetIcon and IsAdministrationMdiType give
                // it null and false.
                case MdiType.Unknown:
                    return Texts.MdiTypeNotSet;
            }

            // Reached by WorkingPage, ObjectRelations and any value with no case above. The
            // caption then comes from EnumToString of the value instead of a resource.
            return mdiType.EnumToString();
        }

        /// <summary>
        /// Looks up an icon by resource name through IconImage.Get, always passing null as the
        /// second argument. Several kinds share one name: Reference serves four reference-related
        /// kinds, and Calendar_small, Mail_small and Event_small each serve two. WorkingPage,
        /// ObjectRelations, SystemLog, FileServer and Unknown have no case and return null.
        /// </summary>
        public static IconImage GetIcon(this MdiType mdiType)
        {
            switch (mdiType)
            {
                case MdiType.AccessGroups:
                    return IconImage.Get("Accesses_small", null);

                case MdiType.Workflow:
                    return IconImage.Get("WorkflowComplete", null);

                case MdiType.Desktop:
                    return IconImage.Get("ChangeList", null);

                case MdiType.History:
                    return IconImage.Get("Version_small", null);

                case MdiType.RecycleBin:
                    return IconImage.Get("RecycleBin", null);

                case MdiType.Reference:
                    return IconImage.Get("Reference", null);

                case MdiType.ReferenceManagement:
                    return IconImage.Get("Administration_small", null);

                case MdiType.ReferencePrototype:
                    // The prototype window uses the same icon as the plain Reference window. Only
                    // its caption from GetText distinguishes it.
                    return IconImage.Get("Reference", null);

                case MdiType.SignatureTypes:
                    return IconImage.Get("SignatureTypes_small", null);

                case MdiType.ObjectsSearch:
                    return IconImage.Get("ObjectsSearch", null);

                case MdiType.Search:
                    return IconImage.Get("SearchAll_small", null);

                case MdiType.ConnectedUsers:
                    return IconImage.Get("UsersMonitor", null);

                case MdiType.Calendar:
                    return IconImage.Get("Calendar_small", null);

                case MdiType.NewCalendar:
                    return IconImage.Get("Calendar_small", null);

                case MdiType.DesignContextChanges:
                    return IconImage.Get("LayersCurrentUser_small", null);

                case MdiType.Stages:
                    return IconImage.Get("Stages_small", null);

                case MdiType.ReferenceObjectProperty:
                    return IconImage.Get("Reference", null);

                case MdiType.ReferenceObjectPrototypeProperty:
                    return IconImage.Get("Reference", null);

                case MdiType.NomenclatureComparing:
                    return IconImage.Get("Intersection_small", null);

                case MdiType.ServerTasks:
                    return IconImage.Get("ServerTasks_small", null);

                case MdiType.Configurations:
                    return IconImage.Get("ConfigurationWindowIcon", null);

                case MdiType.Tasks:
                    return IconImage.Get("Task_small", null);

                case MdiType.Mail:
                    return IconImage.Get("Inbox", null);

                case MdiType.WorkflowProgress:
                    return IconImage.Get("ProcessScheme_small", null);

                case MdiType.Licenses:
                    return IconImage.Get("Licenses", null);
                
                case MdiType.Reminders:
                    return IconImage.Get("Bell", null);

                case MdiType.ServerEventHandlers:
                    return IconImage.Get("Event_small", null);

                case MdiType.MailSettings:
                    return IconImage.Get("AdminImapAccounts", null);

                case MdiType.MailAndTasks:
                    return IconImage.Get("Mail_small", null);

                // AssignmentsTree reuses the MailAndTasks icon even though its caption is
                // TaskTreeText.
                case MdiType.AssignmentsTree:
                    return IconImage.Get("Mail_small", null);

                case MdiType.ServerEventSubscriptions:
                    return IconImage.Get("Event_small", null);

                case MdiType.FilesHistory:
                    return IconImage.Get("CreateVersion", null);

                case MdiType.ProcessMonitor:
                    return IconImage.Get("ProcessMonitor_small", null);
            }

            // Callers must cope with a null icon for every kind not listed above, for example by
            // showing no image.
            return null;
        }

        /// <summary>
        /// Only ServerTasks is tied to a command here, AccessType.System.ManageServerTasks. Every
        /// other kind, including the administration kinds below, returns null, so callers must
        /// treat null as no command attached.
        /// </summary>
        public static AccessCommand GetAccessCommand( this MdiType mdiType )
        {
            if (mdiType == MdiType.ServerTasks)
                return AccessType.System.ManageServerTasks;
            return null;
        }

        /// <summary>
        /// Groups nine kinds as administration windows: AccessGroups, SignatureTypes,
        /// ConnectedUsers, Stages, Licenses, ServerEventHandlers, MailSettings, SystemLog and
        /// FileServer. ServerTasks is not in this set; its access is expressed through
        /// GetAccessCommand instead.
        /// </summary>
        public static bool IsAdministrationMdiType( this MdiType mdiType )
        {
            switch ( mdiType )
            {
                case MdiType.AccessGroups:
                case MdiType.SignatureTypes:
                case MdiType.ConnectedUsers:
                case MdiType.Stages:
                case MdiType.Licenses:
                case MdiType.ServerEventHandlers:
                case MdiType.MailSettings:
                case MdiType.SystemLog:
                case MdiType.FileServer:

                    return true;
            }

            // Any kind not listed above, Unknown included, counts as non-administrative.
            return false;
        }
    }
}
