// Namespaces that files of this part import (using directives) but that hold no type the code
// uses: SelroLia.DOCs.SqlMapper.Models, .Reading, .Databases.Compilers, .ObjectMapping. Declared so that those
// directives resolve.
namespace SelroLia.DOCs.SqlMapper.Models { }
namespace SelroLia.DOCs.SqlMapper.Reading { }
namespace SelroLia.DOCs.SqlMapper.Databases.Compilers { }
namespace SelroLia.DOCs.SqlMapper.ObjectMapping { }
