/*
 * Column settings group that exposes only whether it is custom.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Columns
{
    public interface IColumnSettingsGroup
    {
        bool IsCustom { get; }
    }
}
