// Files of this part import this namespace (left from another edition of the product) without
// using a type of it; no part this one references declares it. Declaring it here lets those
// imports resolve.
namespace SelroLia.DOCs.ServerProfiler.UI
{
}
