// Namespaces of 018 that files of this part import (using directives) but that hold no type:
// 018 declares them empty (018 src/Namespaces.cs), and an empty namespace does not reach another
// assembly, so they are declared here too for those directives to resolve.
namespace SelroLia.DOCs.Database.Select.Tables { }
namespace SelroLia.DOCs.Database.Tables { }
namespace SelroLia.DOCs.Database.Update { }
// Parent namespace of Logging.Loggers.DataLog, imported on its own (Gateways/Readers/DatabaseGateway.cs).
namespace SelroLia.DOCs.DatabaseObjects.Logging.Loggers { }
// Namespaces of the client model (050) that files of this part import (using directives) but
// whose types none of them uses; 050 is not referenced here, so they are declared for those
// directives to resolve.
namespace SelroLia.DOCs.Model.References { }
namespace SelroLia.DOCs.Model.Access { }
