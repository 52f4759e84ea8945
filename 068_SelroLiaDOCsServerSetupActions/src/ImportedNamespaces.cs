// Files of this part import these namespaces (left from other editions of the product) without
// using a type of them; no part declares them. Declaring them here lets those imports resolve.
namespace SelroLia.DOCs.Common.DateTimes
{
}

namespace SelroLia.DOCs.Common.Mail
{
}

namespace SelroLia.DOCs.Common.TypeConversion
{
}

namespace SelroLia.DOCs.Constants
{
}

namespace SelroLia.DOCs.CreationActions
{
}

namespace SelroLia.DOCs.Data.GroupSettings
{
}

namespace SelroLia.DOCs.Data.ParameterValueStorages
{
}

namespace SelroLia.DOCs.Data.Parameters
{
}

namespace SelroLia.DOCs.Database.ChangingData.Decorator
{
}

namespace SelroLia.DOCs.Database.Connections
{
}

namespace SelroLia.DOCs.Database.Constraints
{
}

namespace SelroLia.DOCs.Database.Counters
{
}

namespace SelroLia.DOCs.Database.Data
{
}

namespace SelroLia.DOCs.Database.DataDefinition
{
}

namespace SelroLia.DOCs.Database.Eventing.Data
{
}

namespace SelroLia.DOCs.Database.Exceptions
{
}

namespace SelroLia.DOCs.Database.Expressions
{
}

namespace SelroLia.DOCs.Database.Factories
{
}

namespace SelroLia.DOCs.Database.FieldValues
{
}

namespace SelroLia.DOCs.Database.Fields
{
}

namespace SelroLia.DOCs.Database.GenericQueryResultProcessing
{
}

namespace SelroLia.DOCs.Database.IndexOnTable
{
}

namespace SelroLia.DOCs.Database.IndexedData
{
}

namespace SelroLia.DOCs.Database.MetaData
{
}

namespace SelroLia.DOCs.Database.Naming
{
}

namespace SelroLia.DOCs.Database.Operators
{
}

namespace SelroLia.DOCs.Database.Platforms
{
}

namespace SelroLia.DOCs.Database.Provider.SQLite
{
}

namespace SelroLia.DOCs.Database.Queries
{
}

namespace SelroLia.DOCs.Database.Queries.Results
{
}

namespace SelroLia.DOCs.Database.QueryFormat
{
}

namespace SelroLia.DOCs.Database.SQLite
{
}

namespace SelroLia.DOCs.Database.Select.ParameterDatabaseRepresentation
{
}

namespace SelroLia.DOCs.Database.Sql.Schema
{
}

namespace SelroLia.DOCs.Database.SqlBuilding
{
}

namespace SelroLia.DOCs.Database.Structure.MicrosoftSql
{
}

namespace SelroLia.DOCs.Database.Structure.Oracle
{
}

namespace SelroLia.DOCs.Database.Structure.SqLite
{
}

namespace SelroLia.DOCs.Database.Tables
{
}

namespace SelroLia.DOCs.Database.Toolkit
{
}

namespace SelroLia.DOCs.Database.Update
{
}

namespace SelroLia.DOCs.DatabaseObjects.Actions
{
}

namespace SelroLia.DOCs.DatabaseObjects.Add
{
}

namespace SelroLia.DOCs.DatabaseObjects.Cache.References
{
}

namespace SelroLia.DOCs.DatabaseObjects.Classifier
{
}

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Parameters
{
}

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Queries
{
}

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Stages
{
}

namespace SelroLia.DOCs.DatabaseObjects.Handlers.References.Hierarchy
{
}

namespace SelroLia.DOCs.DatabaseObjects.Import.System.Import
{
}

namespace SelroLia.DOCs.DatabaseObjects.Managers
{
}

namespace SelroLia.DOCs.DatabaseObjects.Managers.Implementations
{
}

namespace SelroLia.DOCs.DatabaseObjects.OperationResults
{
}

namespace SelroLia.DOCs.DatabaseObjects.Permissions
{
}

namespace SelroLia.DOCs.DatabaseObjects.Queries.References
{
}

namespace SelroLia.DOCs.DatabaseObjects.Queries.Search.References
{
}

namespace SelroLia.DOCs.DatabaseObjects.Queries.System
{
}

namespace SelroLia.DOCs.DatabaseObjects.Resources
{
}

namespace SelroLia.DOCs.DatabaseObjects.RootObjects
{
}

namespace SelroLia.DOCs.DatabaseObjects.SettingParameterValueSerializers
{
}

namespace SelroLia.DOCs.DatabaseObjects.SettingParameterValues
{
}

namespace SelroLia.DOCs.DatabaseObjects.Tools
{
}

namespace SelroLia.DOCs.DatabaseObjects.Tools.Configurator
{
}

namespace SelroLia.DOCs.DatabaseToolkit.Common.SqlBuilding
{
}

namespace SelroLia.DOCs.DatabaseToolkit.Items
{
}

namespace SelroLia.DOCs.DatabaseToolkit.Routines
{
}

namespace SelroLia.DOCs.DatabaseToolkit.SystemLogging
{
}

namespace SelroLia.DOCs.DatabaseToolkit.Tables
{
}

namespace SelroLia.DOCs.Diagnostics
{
}

namespace SelroLia.DOCs.FullTextSearch.Domain.Models.Files
{
}

namespace SelroLia.DOCs.FullTextSearch.Infastructure.Formats
{
}

namespace SelroLia.DOCs.Localization
{
}

namespace SelroLia.DOCs.Model.Classifier
{
}

namespace SelroLia.DOCs.Model.Macros
{
}

namespace SelroLia.DOCs.Model.References
{
}

namespace SelroLia.DOCs.Model.References.Administration
{
}

namespace SelroLia.DOCs.Model.References.Authentication
{
}

namespace SelroLia.DOCs.Model.References.XmlElements
{
}

namespace SelroLia.DOCs.RuntimeEnvironment
{
}

namespace SelroLia.DOCs.Server.Common.Actions
{
}

namespace SelroLia.DOCs.Server.Common.ExceptionTypes
{
}

namespace SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.ContextDataObjects
{
}

namespace SelroLia.DOCs.ServerSetup.Actions.Properties
{
}

namespace SelroLia.DOCs.ServerSetup.Actions.Setup.ActionsFactory
{
}

namespace SelroLia.DOCs.ServerSetup.WindowsServices.Interop.Convert
{
}

namespace SelroLia.DOCs.Utils
{
}
