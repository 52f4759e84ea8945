/*
 * Hosts a CAD viewer control inside the DOCs file preview and relays events in both directions.
 * CreateCadControl builds the viewer. It wires the measurement handler directly and the
 * SelectionChanged handler through reflection, and falls back to a plain Control when a file
 * cannot be found. Dispose undoes that wiring unless the fallback was taken. Selection arrives
 * from DOCs through SelectCadObjects and leaves the viewer through SetSelection, while saving,
 * hyperlinks and virtual assemblies are delegated to CadDocument and the shared document API, with
 * many failures swallowed.
 */
namespace SelroLia.DOCsFilePreview
{
    using DOCs.Common;
    using DOCs.Model.FilePreview;
    using DOCs.Model.FilePreview.Contract;
    using PdmFramework.CadPresenter;
    using PdmFramework.CadPresenter.Events;
    using PdmFramework.CadPresenter.Model;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using UI;

    /// <summary>
    /// Registers this previewer for the grb extension on x86 under the key AdvancedControl and
    /// keeps it out of the list preview module; the second string is the text tied to an
    /// initialization failure.
    /// </summary>
    [FilePreviewerDescription(
		"T-FLEX CAD format preview Module",
		"Error occurred during initialization of T-FLEX CAD.\nDownload the program from &lt;http://www.cad-vendor.example/download/&gt;",
		Extensions = "grb;",
		Platform = CPUDigitCapacity.x86,
		Key = "AdvancedControl",
		IgnoreInListPreviewModule = true)]
    public class FilePreviewAdvancedControl : FilePreviewControlBase, ICadControlPresenter
    {
        /// <summary>
        /// Static, so one lock is shared by every instance; it guards the reflective event lookup
        /// and the adding and removing of the handler.
        /// </summary>
        private static readonly object _locker = new object();
        /// <summary>
        /// Set only when CreateCadControl fell back to a plain Control, so Dispose does not try to
        /// unhook a viewer that was never built.
        /// </summary>
        private bool _advancedControlCreationError;
        private const string _eventSelectionChanged = "SelectionChanged";
        /// <summary>
        /// These two fields keep the reflectively found event and the bound handler, so that exact
        /// delegate can be removed later; they are cleared together.
        /// </summary>
        private EventInfo? _selectionChangedEventInfo;
        private Delegate? _selectionChangedDelegate;

        public SelectionChangedDelegate? SelectionChanged { get; set; }

        public event EventHandler<StateControlArgs>? StateChanged;
        public event AssemblyTreeChangedEventHandler? AssemblyTreeChanged;

        /// <summary>
        /// A FileNotFoundException, which .NET also raises when a referenced assembly cannot be
        /// loaded, becomes an empty Control plus the flag; any other exception propagates.
        /// </summary>
        protected override Control CreateCadControl()
        {
            try
            {
                return CreateAdvancedControl();
            }
            catch (FileNotFoundException _)
            {
                _advancedControlCreationError = true;
                return Activator.CreateInstance<Control>();
            }
        }

        /// <summary>
        /// Gives one of three results: a fresh instance of an existing InternalControl's runtime
        /// type with no handlers attached, a wired AdvancedControl when the UI assembly is loaded,
        /// or otherwise a plain Control.
        /// </summary>
        private Control CreateAdvancedControl()
        {
            Type? controlType;

            if (InternalControl != null)
            {
                controlType = InternalControl.GetType();
            }
            else if (APILoader.UIAssembly != null)
            {
                var advancedControl = new AdvancedControl();
                advancedControl.ObjectsMeasured += Control_ObjectsMeasured;

                SubscribeToSelectionChangedEvent(advancedControl);

                if (Application.Product == Application.ProductType.ProfessionalCAD)
                    advancedControl.ViewStyle = Control.ViewStyleMode.FullControl;

                return advancedControl;
            }
            else
            {
                controlType = typeof(Control);
            }

            return (Control)Activator.CreateInstance(controlType);
        }

        /// <summary>
        /// Any failure while toggling edit rights is ignored, and a CadControl that is not an
        /// AdvancedControl is left unchanged.
        /// </summary>
        protected override void TrySetCanEditDocuments(bool canEdit)
        {
            try
            {
                SetCanEditDocuments(canEdit);
            }
            catch { }
        }

        private void SetCanEditDocuments(bool canEdit)
        {
            if (CadControl is AdvancedControl advancedControl)
            {
                advancedControl.CanEditDocuments = canEdit;
            }
        }

        private void Control_ObjectsMeasured(object? sender, UI.ObjectsMeasuredEventArgs e)
        {
            // Keeps the measuring command active after each result, then converts the objects and
            // values into the DOCs measure form before raising them.
            e.KeepCommandRunning = true;
            var cadMeasureInfoCreator = new Measures.CadMeasureInfoCreator(new Services.MessageWindowService());
            Measures.CadMeasureInfo cadMeasureInfo = cadMeasureInfoCreator.CreateMeasuresInfo(e.Objects!, e.Values!);
            RaiseObjectsMeasuredEvent(
                new DOCs.Model.FilePreview.CADInteraction.ObjectsMeasuredEventArgs(cadMeasureInfo.Values, cadMeasureInfo.Objects)
            );
        }

        /// <summary>
        /// Found by this name in SubscribeToSelectionChangedEvent: renaming it makes the
        /// subscription silently skip, and an incompatible signature makes CreateDelegate throw.
        /// </summary>
        private void Control_SelectionChanged(object? sender, DocumentEventArgs e)
        {
            RaiseSelectionChangedEvent(e);
        }

        public void OnSelectionChanged(IEnumerable<AssemblyItem> items)
        {
            SelectionChanged?.Invoke(new SelectionChangedArgs(items));
        }

        public override void SelectCadObjects(IReadOnlyCollection<DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.AssemblyItemDto> items)
        {
            // Select is deferred, so the DTOs become new AssemblyItem objects only when a
            // subscriber enumerates the sequence, and again on every enumeration.
            var assemblyItems = items.Select(item => new AssemblyItem
            {
                Name = item.Name,
                Denotation = item.Denotation,
                Guid = item.Guid,
                HierarchyLink = item.HierarchyLink,
            });
            SelectionChanged?.Invoke(new SelectionChangedArgs(assemblyItems));
        }

        public override void ChangeTree(string configuration)
        {
            OnAssemblyTreeChanged(new AssemblyTreeChangedEventArgs() { Filter = configuration });
        }

        public void OnAssemblyTreeChanged(AssemblyTreeChangedEventArgs args)
        {
            AssemblyTreeChanged?.Invoke(this, args);
        }

        public void OnStateControlChanged(StateControl stateControl)
        {
            StateChanged?.Invoke(this, new StateControlArgs(stateControl));
        }

        public void SetSelection(IEnumerable<AssemblyItem> assemblyItems)
        {
            // A null or empty selection returns before DocsCallback or any event is touched;
            // otherwise DocsCallback is told first, then the base event gets DTO copies.
            if (assemblyItems is null || !assemblyItems.Any()) return;
            DocsCallback?.SetSelected(assemblyItems);
            List<DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.AssemblyItemDto> modeldtos = assemblyItems.Select(item => new DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.AssemblyItemDto
            {
                Denotation = item.Denotation,
                Guid = item.Guid,
                HierarchyLink = item.HierarchyLink,
                Name = item.Name
            }).ToList();

            RaiseObjectSelectedInCadEvent(
                    new DOCs.Model.FilePreview.CADInteraction.CADControlCustomEventArgs(modeldtos)
                );
        }

        public IDocsCallback? DocsCallback { get; set; }

        public bool IsDocumentChanged()
        {
            return CadDocument?.Changed == true;
        }

        /// <summary>
        /// Tries a save without the nomenclature dialog first; if that throws, a plain Save runs
        /// and its own exception reaches the caller.
        /// </summary>
        public void SaveChanges()
        {
            try
            {
                TrySaveChangeWithoutDialog();
            }
            catch 
            {
                CadDocument?.Save();
            }
        }

        private void TrySaveChangeWithoutDialog()
        {
            CadDocument?.Save(new SelroLia.Model.SaveOptions() { ShowNomenclatureDialog = false});
        }
        

        public void ShowVirtualAssembly(ShowFileContext showFileContext)
        {         
            var context = new SelroLiaFileContext()
            {
                VirtualAssembly = showFileContext.OpeningObjectGuid,
                Context = showFileContext.AdditionalUniqueKey,
                ReadOnly = false
            };

            // The document is detached from the viewer before CloseDocument, and the writable
            // context is stored as LastContext before the virtual assembly is opened and shown in
            // the 2D window type.
            if (InternalControl != null)
            {
                InternalControl.Document = null;
            }
            CloseDocument();
            LastContext = context;

            // A failure setting up the cancellation window delay does not stop the opening.
            try
            {
                SelroLiaCadApiHelper.InitializeCancellationWindowDelay();
            }
            catch { }

            var document = SelroLiaSharedDocument.OpenVirtualAssembly(
                showFileContext.OpeningObjectGuid,
                showFileContext.AdditionalUniqueKey,
                false,
                showFileContext.LinkedObjectInstanceGuid);
            ShowDocument(document, DOCs.Model.Configuration.Dialogs.Layout.SelroLiaCadWindowType.TwoD, true, showFileContext.ViewAreaSize);
        }

        public void RunHyperlink(string uri)
        {
            try
            {
                RunHyperlinkCore(uri);
            }
            catch{}
        }

        private void RunHyperlinkCore(string uri)
        {
            Application.RunHyperlink(uri, CadDocument);
        }

        protected override void Dispose(bool disposing)
        {
            // Exceptions while unhooking are swallowed so base.Dispose always runs.
            try
            {
                if (!_advancedControlCreationError)
                {
                    DisposeAdvancedControl();
                }
            }
            catch { }

            base.Dispose(disposing);
        }

        private void DisposeAdvancedControl()
        {
            if (InternalControl is AdvancedControl advancedControl)
            {
                advancedControl.ObjectsMeasured -= Control_ObjectsMeasured;

                UnSubscribeToSelectionChangedEvent(advancedControl);
            }
        }

        private void SubscribeToSelectionChangedEvent(AdvancedControl control)
        {
            // An earlier delegate is removed through the control passed in, which also clears the
            // cached event, so the lookup below runs again.
            if (_selectionChangedDelegate != null)
            {
                UnSubscribeToSelectionChangedEvent(control);

                _selectionChangedDelegate = null;
            }

            MethodInfo? eventHandler;
            Delegate? handlerDelegate;
            lock (_locker)
            {
                // If the type has no SelectionChanged event or its handler type is null, the
                // method returns without subscribing.
                _selectionChangedEventInfo ??= control.GetType().GetEvent(_eventSelectionChanged);
            }

            if (_selectionChangedEventInfo?.EventHandlerType is null)
                return;

            // Both Public and NonPublic are needed because Control_SelectionChanged is private.
            eventHandler = this.GetType().GetMethod(nameof(Control_SelectionChanged),
                BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);

            if (eventHandler is null)
                return;

            handlerDelegate = Delegate.CreateDelegate(_selectionChangedEventInfo.EventHandlerType, this, eventHandler);

            lock (_locker)
            {
                _selectionChangedEventInfo.AddEventHandler(control, handlerDelegate);
            }

            _selectionChangedDelegate = handlerDelegate;
        }

        private void UnSubscribeToSelectionChangedEvent(AdvancedControl control)
        {
            // Does nothing unless a subscription is recorded; afterwards both fields are null, so
            // the next subscribe repeats the lookup.
            if (_selectionChangedDelegate == null || _selectionChangedEventInfo == null)
                return;

            lock (_locker)
            {
                _selectionChangedEventInfo.RemoveEventHandler(control, _selectionChangedDelegate);
            }

            _selectionChangedDelegate = null;
            _selectionChangedEventInfo = null;
        }
    }
}
