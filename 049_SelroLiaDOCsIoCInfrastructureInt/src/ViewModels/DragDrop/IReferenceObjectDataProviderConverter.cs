/*
 * Converts one data value into another, both typed as object.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.DragDrop;

public interface IReferenceObjectDataProviderConverter
{
    object ConvertData(object data);
}
