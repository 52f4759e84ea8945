// Files of this part import these namespaces (left from other editions of the product) without
// using a type of them; no part this one references declares them. Declaring them here lets
// those imports resolve.
namespace SelroLia.Common
{
}

namespace SelroLia.DOCs.Containers
{
}

namespace SelroLia.DOCs.Converter.LegacyMetods
{
}

namespace SelroLia.DOCs.Converter.OldDatabaseEntities
{
}

namespace SelroLia.DOCs.Converter.ReportObjects
{
}

namespace SelroLia.DOCs.Data.Common
{
}

namespace SelroLia.DOCs.Data.Import
{
}

namespace SelroLia.DOCs.Database.DbSystems
{
}

namespace SelroLia.DOCs.Database.MetaData
{
}

namespace SelroLia.DOCs.Database.SqlExpression
{
}

namespace SelroLia.DOCs.DatabaseObjects.Classes
{
}

namespace SelroLia.DOCs.DatabaseObjects.DataTypes
{
}

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Objects
{
}

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Queries
{
}

namespace SelroLia.DOCs.DatabaseObjects.Import.RelationalDatabase
{
}

namespace SelroLia.DOCs.DatabaseObjects.Objects
{
}

namespace SelroLia.DOCs.DatabaseObjects.Resources
{
}

namespace SelroLia.DOCs.DatabaseObjects.Tables
{
}

namespace SelroLia.DOCs.Model.Classes
{
}

namespace SelroLia.DOCs.Model.Macros
{
}

namespace SelroLia.DOCs.Model.References
{
}

namespace SelroLia.DOCs.Model.Structure.Conditions
{
}

namespace SelroLia.DOCs.Model.Structure.FileServers
{
}

namespace SelroLia.DOCs.Model.Structure.ObjectTypes
{
}

namespace SelroLia.DOCs.Model.Units
{
}

namespace SelroLia.DOCs.Queries.Entities
{
}

namespace SelroLia.DOCs.Server.Queries
{
}

namespace SelroLia.DOCs.Shell
{
}

namespace SelroLia.DOCs.Utils
{
}

namespace SelroLia.DOCs.Data.Common.DataTransferObjects
{
}

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
}

namespace SelroLia.DOCs.Model.References.Files
{
}
