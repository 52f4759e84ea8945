// The processes plug-in's files import these namespaces: some that nothing in the sources declares, others only
// its files not yet in the build declare. Declaring the namespaces here lets those imports resolve; imports of
// names that would hide other names its files use (Classes, Roles, Common, Resources...) are dropped instead.

namespace SelroLia.DOCs.Model.AccessControl
{
}

namespace SelroLia.DOCs.Model.Activeds
{
}

namespace SelroLia.DOCs.Model.Activities
{
}

namespace SelroLia.DOCs.Model.Activities.Notifications
{
}

namespace SelroLia.DOCs.Model.Authentication
{
}

namespace SelroLia.DOCs.Model.Bookmarks
{
}

namespace SelroLia.DOCs.Model.Cache
{
}

namespace SelroLia.DOCs.Model.Classes.Components
{
}

namespace SelroLia.DOCs.Model.Configuration.Privilege
{
}

namespace SelroLia.DOCs.Model.Configuration.Security
{
}

namespace SelroLia.DOCs.Model.Conversions
{
}

namespace SelroLia.DOCs.Model.Dictionaries
{
}

namespace SelroLia.DOCs.Model.DropdownListValues
{
}

namespace SelroLia.DOCs.Model.Expressions.Template
{
}

namespace SelroLia.DOCs.Model.Expressions.Tokens
{
}

namespace SelroLia.DOCs.Model.File
{
}

namespace SelroLia.DOCs.Model.Files
{
}

namespace SelroLia.DOCs.Model.History
{
}

namespace SelroLia.DOCs.Model.Macros.CodeAnalysis.LanguageProperty
{
}

namespace SelroLia.DOCs.Model.Macros.MathScript.TypeSystem
{
}

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
}

namespace SelroLia.DOCs.Model.Macros.ObjectModel.Compilation
{
}

namespace SelroLia.DOCs.Model.Macros.ObjectModel.Processes
{
}

namespace SelroLia.DOCs.Model.Macros.ObjectModel.Types.Native
{
}

namespace SelroLia.DOCs.Model.Macros.Processes
{
}

namespace SelroLia.DOCs.Model.Macros.Processes.Properties
{
}

namespace SelroLia.DOCs.Model.Notifications.Notifications
{
}

namespace SelroLia.DOCs.Model.Objects
{
}

namespace SelroLia.DOCs.Model.Objects.Procedure
{
}

namespace SelroLia.DOCs.Model.Options
{
}

namespace SelroLia.DOCs.Model.Parameters.ParameterService
{
}

namespace SelroLia.DOCs.Model.Permissions
{
}

namespace SelroLia.DOCs.Model.Platform.Services
{
}

namespace SelroLia.DOCs.Model.Portal
{
}

namespace SelroLia.DOCs.Model.Processes.Assignment
{
}

namespace SelroLia.DOCs.Model.Processes.Assignment.Extensions
{
}

namespace SelroLia.DOCs.Model.Processes.Assignments
{
}

namespace SelroLia.DOCs.Model.Processes.Automation
{
}

namespace SelroLia.DOCs.Model.Processes.Businesses
{
}

namespace SelroLia.DOCs.Model.Processes.Classifications
{
}

namespace SelroLia.DOCs.Model.Processes.Client.TaskProcessors
{
}

namespace SelroLia.DOCs.Model.Processes.CommandPanel
{
}

namespace SelroLia.DOCs.Model.Processes.ControlSettings
{
}

namespace SelroLia.DOCs.Model.Processes.Criteria
{
}

namespace SelroLia.DOCs.Model.Processes.Criteria.Operations
{
}

namespace SelroLia.DOCs.Model.Processes.Ddl
{
}

namespace SelroLia.DOCs.Model.Processes.Dialogs
{
}

namespace SelroLia.DOCs.Model.Processes.Dialogs.Serialization
{
}

namespace SelroLia.DOCs.Model.Processes.Dispatching
{
}

namespace SelroLia.DOCs.Model.Processes.Enums
{
}

namespace SelroLia.DOCs.Model.Processes.Events
{
}

namespace SelroLia.DOCs.Model.Processes.Events.Contexts
{
}

namespace SelroLia.DOCs.Model.Processes.Events.Contexts.Data
{
}

namespace SelroLia.DOCs.Model.Processes.Events.Contexts.Data.Internal
{
}

namespace SelroLia.DOCs.Model.Processes.Events.Extensions
{
}

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
}

namespace SelroLia.DOCs.Model.Processes.Events.Initiators
{
}

namespace SelroLia.DOCs.Model.Processes.Events.Initiators.BaseImplementation
{
}

namespace SelroLia.DOCs.Model.Processes.Events.Serialization
{
}

namespace SelroLia.DOCs.Model.Processes.Events.Subscribers
{
}

namespace SelroLia.DOCs.Model.Processes.ExtensionMethods
{
}

namespace SelroLia.DOCs.Model.Processes.Logs
{
}

namespace SelroLia.DOCs.Model.Processes.Macros.Analyzers
{
}

namespace SelroLia.DOCs.Model.Processes.Macros.Expressions
{
}

namespace SelroLia.DOCs.Model.Processes.Macros.Flowchart.Activities
{
}

namespace SelroLia.DOCs.Model.Processes.Macros.Flowchart.Classes
{
}

namespace SelroLia.DOCs.Model.Processes.Macros.Flowchart.Extensions
{
}

namespace SelroLia.DOCs.Model.Processes.Macros.Internal
{
}

namespace SelroLia.DOCs.Model.Processes.Macros.ObjectModel
{
}

namespace SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types
{
}

namespace SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types.Extensions
{
}

namespace SelroLia.DOCs.Model.Processes.Macros.Path
{
}

namespace SelroLia.DOCs.Model.Processes.Mail
{
}

namespace SelroLia.DOCs.Model.Processes.Mail.Data
{
}

namespace SelroLia.DOCs.Model.Processes.Mail.Extensions
{
}

namespace SelroLia.DOCs.Model.Processes.Methodology
{
}

namespace SelroLia.DOCs.Model.Processes.Notification
{
}

namespace SelroLia.DOCs.Model.Processes.Notification.ServerTasks
{
}

namespace SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Data
{
}

namespace SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Data.Internal
{
}

namespace SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal
{
}

namespace SelroLia.DOCs.Model.Processes.Notification.ServerTasks.ProcessTasks
{
}

namespace SelroLia.DOCs.Model.Processes.Objects
{
}

namespace SelroLia.DOCs.Model.Processes.Objects.ExceptionHandling
{
}

namespace SelroLia.DOCs.Model.Processes.Objects.Exceptions
{
}

namespace SelroLia.DOCs.Model.Processes.Objects.Exceptions.SystemExceptions
{
}

namespace SelroLia.DOCs.Model.Processes.Objects.Interfaces
{
}

namespace SelroLia.DOCs.Model.Processes.Objects.Rules
{
}

namespace SelroLia.DOCs.Model.Processes.Objects.Rules.RuleResults.Details.Internal
{
}

namespace SelroLia.DOCs.Model.Processes.Parameters
{
}

namespace SelroLia.DOCs.Model.Processes.Parameters.Converters
{
}

namespace SelroLia.DOCs.Model.Processes.Parameters.Serialization
{
}

namespace SelroLia.DOCs.Model.Processes.Raml
{
}

namespace SelroLia.DOCs.Model.Processes.Raml.ObjectModel
{
}

namespace SelroLia.DOCs.Model.Processes.Resources
{
}

namespace SelroLia.DOCs.Model.Processes.Resources.Strings
{
}

namespace SelroLia.DOCs.Model.Processes.Service
{
}

namespace SelroLia.DOCs.Model.Processes.Timers
{
}

namespace SelroLia.DOCs.Model.Processes.Validation
{
}

namespace SelroLia.DOCs.Model.Processes.Variables
{
}

namespace SelroLia.DOCs.Model.Processes.Variables.Converters
{
}

namespace SelroLia.DOCs.Model.Processes.Variables.Support
{
}

namespace SelroLia.DOCs.Model.Projects
{
}

namespace SelroLia.DOCs.Model.ReferenceTables
{
}

namespace SelroLia.DOCs.Model.References.ActiveAction
{
}

namespace SelroLia.DOCs.Model.References.ActiveActions
{
}

namespace SelroLia.DOCs.Model.References.ActiveReport
{
}

namespace SelroLia.DOCs.Model.References.Artifacts
{
}

namespace SelroLia.DOCs.Model.References.Assignments
{
}

namespace SelroLia.DOCs.Model.References.Assignments.Assignees
{
}

namespace SelroLia.DOCs.Model.References.Configurations
{
}

namespace SelroLia.DOCs.Model.References.Constants
{
}

namespace SelroLia.DOCs.Model.References.Diagrams
{
}

namespace SelroLia.DOCs.Model.References.DistributedActions.Actions
{
}

namespace SelroLia.DOCs.Model.References.DynamicProperties
{
}

namespace SelroLia.DOCs.Model.References.EventViewers
{
}

namespace SelroLia.DOCs.Model.References.File
{
}

namespace SelroLia.DOCs.Model.References.Files.Extensions
{
}

namespace SelroLia.DOCs.Model.References.History
{
}

namespace SelroLia.DOCs.Model.References.Images
{
}

namespace SelroLia.DOCs.Model.References.Maps
{
}

namespace SelroLia.DOCs.Model.References.ObjectTypes
{
}

namespace SelroLia.DOCs.Model.References.PDM
{
}

namespace SelroLia.DOCs.Model.References.ParameterEditors
{
}

namespace SelroLia.DOCs.Model.References.Procedures
{
}

namespace SelroLia.DOCs.Model.References.Procedures.Codes
{
}

namespace SelroLia.DOCs.Model.References.Procedures.Codes.Events
{
}

namespace SelroLia.DOCs.Model.References.Procedures.Rules
{
}

namespace SelroLia.DOCs.Model.References.Procedures.States.Simples
{
}

namespace SelroLia.DOCs.Model.References.ProcessActions
{
}

namespace SelroLia.DOCs.Model.References.ProcessActions.UserState
{
}

namespace SelroLia.DOCs.Model.References.Processes
{
}

namespace SelroLia.DOCs.Model.References.ProductStructureVariants
{
}

namespace SelroLia.DOCs.Model.References.Products
{
}

namespace SelroLia.DOCs.Model.References.ReceiveTimers
{
}

namespace SelroLia.DOCs.Model.References.Recipients
{
}

namespace SelroLia.DOCs.Model.References.ReportList
{
}

namespace SelroLia.DOCs.Model.References.Reports
{
}

namespace SelroLia.DOCs.Model.References.RolesMaps.RuntimeRolesMaps
{
}

namespace SelroLia.DOCs.Model.References.RolesMaps.RuntimeRolesMaps.Collisions
{
}

namespace SelroLia.DOCs.Model.References.RolesMaps.RuntimeRolesMaps.Roles
{
}

namespace SelroLia.DOCs.Model.References.StoragePlaces
{
}

namespace SelroLia.DOCs.Model.References.Structures
{
}

namespace SelroLia.DOCs.Model.References.Styles
{
}

namespace SelroLia.DOCs.Model.References.Styles.ProcessMonitor
{
}

namespace SelroLia.DOCs.Model.References.Tables
{
}

namespace SelroLia.DOCs.Model.References.TaskInbox
{
}

namespace SelroLia.DOCs.Model.References.TaskInboxNetwork
{
}

namespace SelroLia.DOCs.Model.References.TechnologicalProcesses
{
}

namespace SelroLia.DOCs.Model.References.Users.Accounts
{
}

namespace SelroLia.DOCs.Model.References.Versions
{
}

namespace SelroLia.DOCs.Model.Root
{
}

namespace SelroLia.DOCs.Model.Search.Processes
{
}

namespace SelroLia.DOCs.Model.Security.Permissions
{
}

namespace SelroLia.DOCs.Model.Special.NumberFormat
{
}

namespace SelroLia.DOCs.Model.Templates
{
}

namespace SelroLia.DOCs.Model.Terms
{
}

namespace SelroLia.DOCs.Model.Tools.RightsEditor
{
}

namespace SelroLia.DOCs.Model.Tools.Treeview
{
}

namespace SelroLia.DOCs.Model.Transactions
{
}

namespace SelroLia.DOCs.Model.Tunnels
{
}

namespace SelroLia.DOCs.References.ProcedureDialogs
{
}

namespace SelroLia.DOCs.References.RolesMaps.TypicalRolesMaps
{
}

namespace SelroLia.DOCs.References.RolesMaps.TypicalRolesMaps.Conditions
{
}

namespace SelroLia.DOCs.References.RolesMaps.TypicalRolesMaps.Roles
{
}

namespace SelroLia.DOCs.Model.References.Bookmarks
{
}

namespace SelroLia.DOCs.Resources.Culture.Assignments
{
}

namespace SelroLia.DOCs.Resources.Enums
{
}

namespace SelroLia.DOCs.Resources.Enums.ProcessEvents
{
}

namespace SelroLia.DOCs.Resources.Images.ProcessEventsSelroLia.DOCs.Model
{
}

namespace Native
{
}

namespace SelroLia.DOCs.Model.Reports
{
}

namespace SelroLia.DOCs.Model.Events
{
}

namespace SelroLia.DOCs.Model.Notification.Mail
{
}

namespace SelroLia.DOCs.Model.Search.ImmediateFiltering
{
}

namespace SelroLia.DOCs.Resources.Images.ProcessEvents
{
}

namespace SelroLia.DOCs.Model.Events.Managers
{
}
