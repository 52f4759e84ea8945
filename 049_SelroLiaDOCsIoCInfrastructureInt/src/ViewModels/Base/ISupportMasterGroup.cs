/*
 * Exposes a read-only master ParameterGroup for the implementing object.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    public interface ISupportMasterGroup
    {
        ParameterGroup MasterGroup { get; }
    }
}
