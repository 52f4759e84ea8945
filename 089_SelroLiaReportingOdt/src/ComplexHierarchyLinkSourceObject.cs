/*
 * Resolves template paths against the child object of a hierarchy link, so loop items that arrive
 * as links can act as data sources for nested template nodes.
 */
using SelroLia.DOCs.Model.References;

namespace SelroLia.Reporting.Odt
{
    internal class ComplexHierarchyLinkSourceObject : SourceObjectBase
    {
        private readonly ComplexHierarchyLink _link;

        public ComplexHierarchyLinkSourceObject(ComplexHierarchyLink link)
        {
            _link = link;
        }

        protected override ObjectValue GetObjectValue(string path)
        {
            return _link.ChildObject.GetObjectValue(path, false);
        }
    }
}
