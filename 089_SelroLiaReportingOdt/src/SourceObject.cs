/*
 * Resolves template paths on a reference object. It passes along the link through which the object
 * was reached; that link is null for objects taken from a reference listing.
 */
using SelroLia.DOCs.Model.References;

namespace SelroLia.Reporting.Odt
{
    internal class SourceObject : SourceObjectBase
    {
        private readonly ReferenceObject _referenceObject;
        private readonly ComplexHierarchyLink _link;

        public SourceObject(ReferenceObject referenceObject, ComplexHierarchyLink link)
        {
            _referenceObject = referenceObject;
            _link = link;
        }

        protected override ObjectValue GetObjectValue(string path)
        {
            return _referenceObject.GetObjectValue(path, _link, false);
        }
    }
}
