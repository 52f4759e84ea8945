// Namespaces that files of the nomenclature, links and assignments import (left from other
// editions of the product) without using a type of them; no part 050 references declares them.
// Declaring them here lets those imports resolve (as Namespaces.cs does for the rest of the part).
namespace SelroLia.DOCs.Common.Macros { }
namespace SelroLia.DOCs.Model.BlobData.Extensions { }
namespace SelroLia.DOCs.Model.References.ApplicabilityConditions { }
namespace SelroLia.DOCs.Model.References.Links.Containers.Variable { }
namespace SelroLia.DOCs.Utils { }
namespace SelroLia.DOCs.Utils.ConflictObjects { }
