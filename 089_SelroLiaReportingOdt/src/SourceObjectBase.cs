/*
 * Shared path evaluation for template data. Subclasses supply GetObjectValue. GetObjects turns a
 * collection value into child source objects for loops, and GetParameterValue turns a parameter
 * value into placeholder text.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Model.References;

namespace SelroLia.Reporting.Odt
{
    internal abstract class SourceObjectBase : ISourceObject
    {
        protected abstract ObjectValue GetObjectValue(string path);

        public IEnumerable<ISourceObject> GetObjects(string path)
        {
            // A value that is not a collection yields nothing, so the loop body produces no
            // output.
            if (!(GetObjectValue(path) is ObjectValueCollection collection))
                yield break;

            // Values that are neither reference objects nor hierarchy links are skipped.
            foreach (ObjectValue objectValue in collection.Values)
            {
                if (objectValue is ReferenceObjectValue refObjectValue)
                {
                    yield return new SourceObject(refObjectValue.Object, refObjectValue.Link);
                }
                else if (objectValue is ComplexHierarchyLinkValue link)
                {
                    yield return new ComplexHierarchyLinkSourceObject(link.Link);
                }
            }
        }

        public string GetParameterValue(string path)
        {
            if (GetObjectValue(path) is ParameterObjectValue parameterValue)
            {
                // A null value, and any path that is not a parameter, both give an empty string,
                // so the placeholder is replaced by nothing.
                return parameterValue.Value != null ? parameterValue.Value.ToString() : string.Empty;
            }

            return string.Empty;
        }
    }
}
