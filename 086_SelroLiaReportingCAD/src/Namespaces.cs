// Namespaces that files of this part import and whose types they do not use (no part declares them).
namespace SelroLia.DOCs.Model.Macros.Common { }
namespace SelroLia.DOCs.Model.Macros.ObjectModel.DirectoryService { }
namespace SelroLia.Model.WPF.Graphics2D { }
namespace SelroLia.Model.Model2D.Resources { }
namespace SelroLia.Model.Model2D.Base { }
namespace SelroLia.Reporting.Bom.Formatter { }
