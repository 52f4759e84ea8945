/*
 * Holds mutable settings keys: interface, context and application strings, an object id, a
 * parameter group id and the current view Guid.
 */
using System;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    public interface IInnerViewModelSettingsData
    {
        string Interface { get; set; }
        string Context { get; set; }
        string Application { get; set; }
        int ObjectId { get; set; }
        int ParameterGroupId { get; set; }
        Guid CurrentViewId { get; set; }
    }
}
