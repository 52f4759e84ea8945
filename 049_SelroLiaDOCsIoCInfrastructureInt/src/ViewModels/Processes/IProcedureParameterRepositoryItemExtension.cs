/*
 * Editor hooks for procedure parameter values, where each member takes the sender and returns a
 * bool result.
 */
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Processes
{
    public interface IProcedureParameterRepositoryItemExtension
    {
        bool TryGetEditValue(object sender, out object editValue);

        bool SetClear(object sender, object editValue);

        bool SetEdit(object sender, object value);

        bool UpdateValue(object sender, object value);
    }
}
