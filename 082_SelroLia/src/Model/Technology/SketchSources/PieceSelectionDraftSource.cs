using SelroLia.DOCs.Resources.Strings;
using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.Model.Technology.References;
using SelroLia.Model.Technology.References.TechnologyElements;

namespace SelroLia.Model.Technology.SketchSources
{
    /// <summary>
    /// Представляет источник эскиза чертежа для технологической операции формирования заготовительной операции.
    /// </summary>
    public class PieceSelectionDraftSource : DraftSourceBase
    {
        /// <inheritdoc />
        protected override IFilesLinksProvider GetFilesLinksProvider(TechnologyElement selectedReferenceObject) => selectedReferenceObject;

        /// <inheritdoc />
        public override string SourceNameForExpression => Texts.SketchOfPieceSelection;

        /// <inheritdoc />
        public override string ToString() => Texts.PieceSelection;
    }
}
