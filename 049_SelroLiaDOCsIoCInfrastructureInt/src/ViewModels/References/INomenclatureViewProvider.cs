/*
 * Adds to the reference view provider the nomenclature reference it shows, plus a settable
 * callback that receives a collection of hierarchy links.
 */
using System;
using SelroLia.DOCs.Model.References.Nomenclature;
using System.Collections.Generic;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
  public interface INomenclatureViewProvider : IReferenceViewProvider
  {
    NomenclatureReference Nomenclature { get; }
    Action<ICollection<NomenclatureHierarchyLink>> HierachyLinksChanged { get; set; }
  }
}
