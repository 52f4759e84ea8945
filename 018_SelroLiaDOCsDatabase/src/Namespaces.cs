// Namespaces that files of this part import (using directives) but that hold no type the code
// uses: SelroLia.DOCs.Database.Escaping, .Features, .Recursive, .Select.Fields.Conditional,
// .Select.Functions, .Select.Tables, .Tables, .Terms.Conditional, .Update, .Values, .WhereConditions.
// They are declared here so that those directives resolve.
// (SelroLia.DOCs.Database.Common and .Data are not declared: they would hide SelroLia.DOCs.Common
// and SelroLia.DOCs.Data for the "using Common;" / "using Data;" directives inside this part's namespaces.)
namespace SelroLia.DOCs.Database.Escaping { }
namespace SelroLia.DOCs.Database.Features { }
namespace SelroLia.DOCs.Database.Recursive { }
namespace SelroLia.DOCs.Database.Select.Fields.Conditional { }
namespace SelroLia.DOCs.Database.Select.Functions { }
namespace SelroLia.DOCs.Database.Select.Tables { }
namespace SelroLia.DOCs.Database.Tables { }
namespace SelroLia.DOCs.Database.Terms.Conditional { }
namespace SelroLia.DOCs.Database.Update { }
namespace SelroLia.DOCs.Database.Values { }
namespace SelroLia.DOCs.Database.WhereConditions { }
