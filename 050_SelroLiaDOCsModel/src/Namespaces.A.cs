// Namespaces that files of the model's core import (using directives) but that hold no type of
// this build: declared here so that those directives resolve; none of their types is used.
namespace SelroLia.DOCs.Common.References { }
namespace SelroLia.DOCs.Common.Tasks { }
namespace SelroLia.DOCs.Data.Internal { }
namespace SelroLia.DOCs.Data.Objects { }
namespace SelroLia.DOCs.Exceptions { }
namespace SelroLia.DOCs.Extensions { }
namespace SelroLia.DOCs.Model.Description.Expressions { }
namespace SelroLia.DOCs.Model.References.Classifiers.Internal { }
namespace SelroLia.DOCs.Model.References.Folders { }
namespace SelroLia.DOCs.Model.References.Objects { }
namespace SelroLia.DOCs.Model.References.Settings { }
namespace SelroLia.DOCs.Model.References.Tables { }
namespace SelroLia.DOCs.Model.References.Versions { }
namespace SelroLia.DOCs.Model.Security { }
namespace SelroLia.DOCs.Model.Settings { }
namespace SelroLia.DOCs.Model.Structure.Fields { }
namespace SelroLia.DOCs.Model.Tasks { }
namespace SelroLia.DOCs.Model.Utilities { }
namespace SelroLia.DOCs.Security { }
