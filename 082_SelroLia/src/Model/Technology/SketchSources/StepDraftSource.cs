/*
 * Gives the step sketch source. It maps a step or a parts group to the step whose linked files the
 * base class lists.
 */
using SelroLia.DOCs.Resources.Strings;
using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.Model.Technology.References.TechnologyElements;

namespace SelroLia.Model.Technology.SketchSources
{
    /// <summary>
    /// Представляет источник эскиза чертежа для технологического перехода.
    /// </summary>
    public class StepDraftSource : DraftSourceBase
    {
        /// <inheritdoc />
        public override string SourceNameForExpression => Texts.SketchOfStep;

        /// <inheritdoc />
        protected override IFilesLinksProvider GetFilesLinksProvider(TechnologyElement selectedReferenceObject)
        {
            // Only a step or a parts group gives a provider, and the group's parent step may be
            // null. An operation or a process yields null, so no files are listed.
            var result = selectedReferenceObject switch
            {
                StructuredTechnologicalStep step => step,
                StructuredGroupDSE groupDse => groupDse.ParentGroupStep,
                _ => null
            };

            return result;
        }

        /// <inheritdoc />
        public override string ToString() => Texts.TechnologicalStep;
    }
}
