/*
 * Contract for an embedded interactive CAD control. It raises events for measuring, selection
 * changes and custom actions, and exposes its window handle, shared document and version. Callers
 * can also drive what is selected inside the control.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto;

namespace SelroLia.DOCs.Model.FilePreview.CADInteraction
{
    public interface IInteractiveCADControl
    {
        event EventHandler<ObjectsMeasuredEventArgs> ObjectsMeasured;
        event EventHandler<SelectedObjectChangedEventArgs> SelectedObjectChanged;
        event EventHandler<CADControlCustomEventArgs> CADControlCustomEvent;
        event EventHandler<SelectionChangedEventArgs> CADSelectionChanged;

        IntPtr Handle { get; }
        
        void SelectCadObjects(IReadOnlyCollection<AssemblyItemDto> items);
        void ChangeTree(string configuration);

        /// <summary>
        /// SelectedObject and SelectedObjects can both be set, so callers can push a selection into
        /// the control as well as read it.
        /// </summary>
        CADObjectInfo SelectedObject { get; set; }
        IEnumerable<CADObjectInfo> SelectedObjects { get; set; }

        DocumentSharing.SharedDocument Document { get; }
        bool IsInternalControlDisposed { get; }

        InteractiveCADVersionInfo GetVersion();

        /// <summary>
        /// The selectable types are a params array, so a call with no arguments passes an empty
        /// array.
        /// </summary>
        void BeginSelectionSession(params CADObjectTypes[] selectableTypes);
        void EndSelectionSession();
        void ShowStepText(string str);
        IEnumerable<CADObject> GetSelectionAllObjects();
        void SetSelectionFragments(Guid[] guids);
        void SetCADSelection(bool enable);
    }
}
