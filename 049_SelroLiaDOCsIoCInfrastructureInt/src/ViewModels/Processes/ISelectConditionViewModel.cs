/*
 * Disposable dialog view model that exposes the chosen condition as an untyped object.
 */
using System;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Dialogs;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Processes
{
    public interface ISelectConditionViewModel : ISupportDialog, IDisposable
    {
        object Condition { get; }
    }
}
