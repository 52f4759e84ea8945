/*
 * Declares the chart view model for a procedure reference object: it combines layout,
 * initialization, read-only, settings-container and data-reload support with members that set,
 * show and export the procedure.
 */
using System;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Processes
{
    public interface IProcedureChartViewModel :
        ILayoutViewModel,
        IViewModelWithInitialization,
        IViewModel,
        IDialogOwnerWindowSource,
        ISupportDefaultCommand,
        ISupportReadOnly,
        ISettingsContainerOwner,
        ISettingsContainerCreator,
        ISupportDataSourceReload
    {
        ReferenceObject Procedure { get; }

        /// <summary>
        /// Returns the rendered chart as a byte array.
        /// </summary>
        byte[] SaveAsBitmap();

        /// <summary> /// Обновить свойства на редактируемом формуляре для нового активного процесса/шага /// </summary>
        void UpdateFocusedObjectBindingSources();

        /// <summary>
        /// Takes the Guids of the chart objects to show.
        /// </summary>
        void Show(Guid[] objectGuids);

        void SetIsReadOnly(bool isReadOnly);

        void SetProcedure(ReferenceObject procedure);
    }
}
