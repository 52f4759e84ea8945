/*
 * Declares a dialog-capable view model for browsing classes and prototypes, exposing the focused
 * class object and reference, an untyped extra payload, and its data provider.
 */
using System;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Dialogs;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.UI.Client.Common.ViewModels.References.Interfaces
{
    public interface IClassesAndPrototypesViewModel : ISupportDialog
    {
        ClassObject FocusedClassObject { get; }
        ReferenceObject FocusedPrototype { get; }

        /// <summary>
        /// Typed as Object, so consumers must cast it before use.
        /// </summary>
        Object AdditionalInfo { get; }
        IClassesDataProvider DataProvider { get; }
    }
}
