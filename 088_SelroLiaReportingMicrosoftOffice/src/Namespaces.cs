// Namespaces WordReportGenerator.cs imports and no type of this build fills.
namespace SelroLia.DOCs.Model.Structure.Histories { }
