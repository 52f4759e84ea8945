/*
 * Runs one extra asynchronous step for a reference data object, returning a ValueTask.
 */
using System.Threading.Tasks;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Export
{
    public interface IExportObjectSpecialAction
    {
        ValueTask ProcessObjectAsync(ReferenceDataObject obj);
    }
}
