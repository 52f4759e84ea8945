/*
 * Flags telling whether a view model supports views and whether it allows creating them.
 */
using System;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Settings
{
    public interface ISupportOpenAsCommandViews
    {
        Boolean AllowCreateViews { get; }
        Boolean SupportViews { get; }
    }
}
