// Namespaces that files of this part import (using directives) but that hold no type of this
// build: declared here so that those directives resolve; none of their types is used.
namespace SelroLia.DOCs.IoC.Infrastructure.Delegates { }
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base.UI { }
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Legacy { }
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.SettingsData { }
namespace SelroLia.DOCs.Model.AccessControl { }
namespace SelroLia.DOCs.Model.CustomSourceEditors { }
namespace SelroLia.DOCs.Model.DataSources { }
namespace SelroLia.DOCs.Model.Link { }
namespace SelroLia.DOCs.Model.ObjectModel { }
namespace SelroLia.DOCs.Model.Permissions { }
namespace SelroLia.DOCs.Model.References.Files.Preview { }
namespace SelroLia.DOCs.Model.Refs { }
