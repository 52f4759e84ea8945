// Namespaces the BOM generator's files import and no type of this build fills.
namespace SelroLia.DOCs.Reporting { }
namespace SelroLia.DOCs.Model.References.Objects { }
namespace SelroLia.DOCs.Model.References.Bom { }
namespace SelroLia.Reporting.Utils { }
namespace SelroLia.Reporting.Distributions.Bom { }
namespace SelroLia.Reporting.Bom.Properties { }
