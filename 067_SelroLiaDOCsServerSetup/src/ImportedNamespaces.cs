// Files of this part import these namespaces (left from other editions of the product) without
// using a type of them; no part this one references declares them. Declaring them here lets
// those imports resolve.
namespace DevExpress.Utils.CodedUISupport
{
}

namespace DevExpress.XtraSplashScreen
{
}

namespace SelroLia.DOCs.Common.Logging
{
}

namespace SelroLia.DOCs.Common.Tools
{
}

namespace SelroLia.DOCs.Database.Serializers
{
}

namespace SelroLia.DOCs.DatabaseObjects.Connection
{
}

namespace SelroLia.DOCs.DatabaseToolkit.Objects
{
}

namespace SelroLia.DOCs.Databases
{
}

namespace SelroLia.DOCs.Model.Caching
{
}

namespace SelroLia.DOCs.Model.DataTypes.Sql
{
}

namespace SelroLia.DOCs.Model.Internal
{
}

namespace SelroLia.DOCs.ServerSetup.Actions.Tests
{
}

namespace SelroLia.DOCs.ServerSetup.Options
{
}

namespace SelroLia.DOCs.ServerSetup.Tasks
{
}

namespace SelroLia.DOCs.ServerSetup.Threads
{
}

namespace SelroLia.DOCs.ShellExtensions.Support
{
}
