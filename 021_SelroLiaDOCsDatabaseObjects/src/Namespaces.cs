// Namespaces that files of this part import (using directives) but that no referenced assembly
// holds a type of: an empty namespace of another assembly is not visible here, so they are
// declared again in this part so that those directives resolve.
namespace SelroLia.DOCs.Database.Select.Tables { }
namespace SelroLia.DOCs.Database.Tables { }
namespace SelroLia.DOCs.Database.Update { }
namespace SelroLia.DOCs.Model.References { }
namespace SelroLia.DOCs.Model.Access { }
