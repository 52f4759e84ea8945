/*
 * Report generation context carrying configuration settings as a settable string.
 */
namespace SelroLia.DOCs.Model.References.Reporting
{
    public interface IReportGenerationContextWithConfigurationSettings
    {
        string ConfigurationSettingsInfo { get; set; }
    }
}
