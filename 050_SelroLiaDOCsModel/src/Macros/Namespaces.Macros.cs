// Namespaces that files of the macros (Macros, References/Macros, References/Events) import
// (using directives) but that hold no type of this build: declared here so that those directives
// resolve; none of their types is used.
namespace SelroLia.DOCs.Common.Utils { }
namespace SelroLia.DOCs.Connection.Sessions { }
namespace SelroLia.DOCs.Model.Links { }
namespace SelroLia.DOCs.Model.Macros.Flowchart.Classes.Toolbox.Groups { }
namespace SelroLia.DOCs.Model.Macros.ObjectModel.Classes { }
namespace SelroLia.DOCs.Model.Objects { }
namespace SelroLia.DOCs.Model.References.Groups { }
namespace SelroLia.DOCs.Model.References.Macros.Objects { }
namespace SelroLia.DOCs.Model.References.Objects { }
namespace SelroLia.DOCs.Model.References.Products { }
namespace SelroLia.DOCs.Model.References.Settings { }
namespace SelroLia.DOCs.Model.References.Tables { }
namespace SelroLia.DOCs.Resources.Extensions { }
namespace SelroLia.DOCs.Resources.Macros { }
