/*
 * Selects whether a chart shows utilisation or the work time fund.
 */
namespace SelroLia.DOCs.Model.ResourcesUsed
{
    public enum ChartViewEnum
    {
        Utilisation = 0,
        WorkTimeFund = 1
    }
}
