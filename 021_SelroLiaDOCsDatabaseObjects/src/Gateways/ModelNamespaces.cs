// Namespaces of the model part that files of this part import (using directives) but from which
// they use no type; declared here so that those directives resolve without a reference to the
// model part, which itself builds on this one.
namespace SelroLia.DOCs.Model.References { }
namespace SelroLia.DOCs.Model.Access { }
