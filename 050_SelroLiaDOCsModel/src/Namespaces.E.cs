// Namespaces that files of mail, users, reporting, configuration, search and logging import
// (using directives) but that hold no type of this build: declared here so that those directives
// resolve; none of their types is used.
namespace SelroLia.DOCs.Model.Files { }
namespace SelroLia.DOCs.Model.Log { }
namespace SelroLia.DOCs.Model.Properties { }
namespace SelroLia.DOCs.Model.References.Folders { }
namespace SelroLia.DOCs.Model.Security { }
namespace SelroLia.DOCs.Resources.Extensions { }
