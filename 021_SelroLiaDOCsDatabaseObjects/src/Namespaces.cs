// Namespaces that files of this part import (using directives) but that hold no type the code
// uses. 018 declares them too, but an empty namespace is not written into an assembly, so they
// are declared here as well for those directives to resolve.
namespace SelroLia.DOCs.Database.Tables { }
namespace SelroLia.DOCs.Database.Update { }
namespace SelroLia.DOCs.Database.Select.Tables { }
namespace SelroLia.DOCs.Model.References { }
namespace SelroLia.DOCs.Model.Access { }
