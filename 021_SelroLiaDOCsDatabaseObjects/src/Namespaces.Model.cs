// Namespaces of the client model (050) that files of this part import (using directives) but
// whose types none of them uses; 050 is not referenced here, so they are declared for those
// directives to resolve.
namespace SelroLia.DOCs.Model.References { }
namespace SelroLia.DOCs.Model.Access { }
