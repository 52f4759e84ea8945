/*
 * Progress callback that takes a total count and a running counter.
 */
namespace SelroLia.DOCs.DatabaseObjects.Import
{
    public delegate void ObjectsProcessCallback(int TotalCount, int Counter);
}
