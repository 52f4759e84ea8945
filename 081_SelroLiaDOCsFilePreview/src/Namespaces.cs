// Namespaces that files of this part import and whose types they do not use (no part declares them).
namespace SelroLia.DOCs.Model.Workspaces.Folders { }
namespace SelroLia.DOCs.Model.Model2D { }
namespace SelroLia.DOCs.Model.Metadata { }
