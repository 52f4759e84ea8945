/*
 * Options for a paste: paste as values, change existing objects or create new ones, start from the
 * current column, and which class new objects get.
 */
using System;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.DragDrop;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
  public interface IReferencePasteData
  {
    bool PasteAsValues { get; set; }
    bool ChangeExistingObjects { get; set; }
    bool AllowCreateNewObjects { get; set; }
    bool PasteFromCurrentColumn { get; set; }
    bool LinkPermanentCharacteristicsOnCopy { get; set; }
    Guid NewObjectClassId { get; set; }
    bool SaveSettingsForCurrentSession { get; set; }
  }
}
