// Files of this library import these namespaces without using a type of them (the files declaring
// their types are not among the sources). Declaring the namespaces here lets those imports resolve.
namespace SelroLia.Common.ObjectProperties
{
}

namespace SelroLia.PdmFramework.Repository.BaseTable
{
}

namespace SelroLia.PdmFramework.Repository.Wrappers
{
}
