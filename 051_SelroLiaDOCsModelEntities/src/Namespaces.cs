// Namespaces that files of this part import (using directives) but that hold no type of this
// build: declared here so that those directives resolve; none of their types is used.
namespace SelroLia.DOCs.Model.Expressions { }
