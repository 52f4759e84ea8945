// Namespaces that files of this part import and whose types they do not use (no part declares them).
namespace SelroLia.DOCs.Model.Workspaces.Folders { }
