/*
 * Gives the operation sketch source. It finds the operation for an operation, a step or a parts
 * group, so the operation's linked files can be listed by the base class.
 */
using SelroLia.DOCs.Resources.Strings;
using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.Model.Technology.References.TechnologyElements;

namespace SelroLia.Model.Technology.SketchSources
{
    /// <summary>
    /// Представляет источник эскиза чертежа для тех. операции.
    /// </summary>
    public class OperationDraftSource : DraftSourceBase
    {
        /// <inheritdoc />
        public override string SourceNameForExpression => Texts.SketchOfOperation;

        /// <inheritdoc />
        protected override IFilesLinksProvider GetFilesLinksProvider(TechnologyElement selectedReferenceObject)
        {
            // A step uses its own operation, and a parts group uses the operation it belongs to,
            // which may be null. Any other element, such as a process, yields null, and the base
            // class then returns an empty list.
            var result = selectedReferenceObject switch
            {
                StructuredTechnologicalOperation operation => operation,
                StructuredTechnologicalStep step => step.Operation,
                StructuredGroupDSE groupDse => groupDse.ParentGroupOperation,
                _ => null
            };

            return result;
        }

        /// <inheritdoc />
        public override string ToString() => Texts.OperationText;
    }
}
