/*
 * Gives the process sketch source. It climbs from any structured level to its technological
 * process, so the base class lists that process's linked files.
 */
using SelroLia.DOCs.Resources.Strings;
using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.Model.Technology.References.TechnologyElements;

namespace SelroLia.Model.Technology.SketchSources
{
    /// <summary>
    /// Представляет источник эскиза чертежа для технологического процесса.
    /// </summary>
    public class TechProcessDraftSource : DraftSourceBase
    {
        /// <inheritdoc />
        public override string SourceNameForExpression => Texts.SketchOfTechProcess;

        /// <inheritdoc />
        protected override IFilesLinksProvider GetFilesLinksProvider(TechnologyElement selectedReferenceObject)
        {
            // An operation goes through its Process, and a step goes through its operation to that
            // operation's process. A parts group uses its own Process. Any other element yields
            // null, and the base class then gives an empty list.
            var result = selectedReferenceObject switch
            {
                StructuredTechnologicalProcess techProcess => techProcess,
                StructuredTechnologicalOperation operation => operation.Process,
                StructuredTechnologicalStep step => step.Operation.Process,
                StructuredGroupDSE groupDse => groupDse.Process,
                _ => null
            };

            return result;
        }

        /// <inheritdoc />
        public override string ToString() => Texts.TechProcess;
    }
}
