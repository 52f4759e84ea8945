// The mail contracts import these namespaces without using a type of them (the files declaring
// their types are not among the sources). Declaring the namespaces here lets those imports resolve.
namespace SelroLia.DOCs.RPC.Streaming
{
}

namespace SelroLia.DOCs.Common.Mail
{
}
