/*
 * Contract for numbering report positions in a group table within a generation context.
 */
using SelroLia.DOCs.Model.References.Bom;

namespace SelroLia.Reporting.Bom
{
    public interface IPositionsHelper
    {
        void FillReportPositions(IReportGenerationContext context, DataSetBomGenerator.BomGroupsTable bomGroupsTable);

    }

}
