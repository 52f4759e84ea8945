using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.IoC.Infrastructure.Enums.ObjectStructure;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base.GridViewModel;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base.TreeViewModel;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.ObjectProperties;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Settings;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.ObjectStructure;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Extensions;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.ObjectStructure
{
    /// <summary>
    /// Интерфейс, описывающий модель представления структуры объектов.
    /// </summary>
    public interface IObjectStructureViewModel :
        ITreeViewModel,
        IGridViewModel,
        IDataSourceViewModel,
        ISupportViewServices,
        ILayoutViewModel,
        IViewModelWithInitialization,
        IViewModel,
        IDialogOwnerWindowSource,
        ISupportDefaultCommand,
        ISupportReadOnly,
        ISupportDataSourceReload,
        ISupportSelection,
        INotifyPropertyChanged,
        ISupportClipboard,
        ISupportSelectionLock,
        ISupportResetAndReload,
        ISupportResetUIObject,
        ISupportPanels,
        IPanelsAction,
        ISupportCustomization,
        IInitializableGridViewModel,
        ISupportCheckboxes,
        ISupportFindViewModels
    {
        // Objects
        IReferenceViewProvider CurrentViewProvider { get; }
        /// <summary>
        /// True when the structure is shown inside the explorer window rather than as a standalone
        /// view.
        /// </summary>
        bool InExplorer { get; set; }
        /// <summary>
        /// Asked before ExternalNavigationBar is used; a false result keeps the structure on its
        /// own navigation.
        /// </summary>
        Func<bool> CanUseExternalNavigationBar { get; set; }
        /// <summary>
        /// Navigation bar supplied by the host window; it is used only while
        /// CanUseExternalNavigationBar allows it.
        /// </summary>
        INavigationBarViewModel ExternalNavigationBar { get; set; }
        /// <summary>
        /// Switches how the structure is built and displayed; the values are defined in the
        /// StructureMode enum.
        /// </summary>
        StructureMode Mode { get; set; }
        /// <summary>
        /// References whose objects form the top level of the tree; more than one reference gives
        /// several roots.
        /// </summary>
        Reference[] RootReferences { get; set; }
        /// <summary>
        /// Object and link the structure is opened for when it is shown inside a dialog.
        /// </summary>
        DesktopObjectWithLink DialogObject { get; set; }
        /// <summary>
        /// Extra filter applied on top of the structure settings when objects are loaded.
        /// </summary>
        Filter ContextFilter { get; set; }
        bool CanShowRootProperties { get; set; }
        /// <summary>
        /// Key under which the structure settings are stored, so that different screens keep
        /// separate settings.
        /// </summary>
        string SettingsContext { get; set; }
        CreationMode CreationMode { get; set; }
        /// <summary>
        /// Owner, creator, object and link from the DataLoadingMacroContext group together describe
        /// the context passed to macros that run while data is loaded.
        /// </summary>
        IDataObjectViewModel DataLoadingMacroContextOwner { get; set; }
        IMacroContextCreator DataLoadingMacroContextCreator { get; set; }
        ReferenceObject DataLoadingMacroContextObject { get; set; }
        /// <summary>
        /// When set, deleted objects stay in the tree instead of being filtered out.
        /// </summary>
        bool ShowDeletedObjects { get; set; }
        bool CreateWithDialog { get; set; }
        /// <summary>
        /// Allows hierarchy links to be grouped in the tree; the groups are kept in GroupCache.
        /// </summary>
        bool AllowHierarchyLinksGrouping { get; set; }
        /// <summary>
        /// Cache of built structure groups; it is read-only here because the view model owns it.
        /// </summary>
        GroupCache GroupCache { get; }
        ComplexHierarchyLink DataLoadingMacroContextLink { get; set; }
        bool ShowCreateReferenceObjectCommand { get; set; }
        /// <summary>
        /// True when the current settings use variables, which is when EditVariables has anything
        /// to edit.
        /// </summary>
        bool HasVariables { get; }


        // Methods
        void SetIsReadOnly(bool isReadOnly);

        /// <summary>
        /// Обновляет дерево для <paramref name="objects"/>.
        /// </summary>
        /// <param name="objects"> Объекты, для которых нужно обновить дерево. </param>
        /// <param name="refreshId"> Id операции, сохраняемого в обновленные вью модели. </param>
        /// <param name="token"> Токен отмены. </param>
        Task RefreshVmStructure(DesktopObject[] objects, Guid refreshId, CancellationToken token);
        /// <summary>
        /// Обновляет родительские вью модели для <paramref name="objects"/>.
        /// </summary>
        /// <param name="objects"> Объекты, для которых нужно обновить дерево. </param>
        /// <param name="refreshId"> Id операции, сохраняемого в обновленные вью модели. </param>
        /// <param name="withParentVms"> Дополнительно обновлять структуры, содержащие объекты из <paramref name="objects"/>. </param>
        /// <param name="token"> Токен отмены. </param>
        Task RefreshVmStructure(DesktopObject[] objects, Guid refreshId, bool withParentVms, CancellationToken token);

        /// <summary>
        /// Выполняет подготовку к обновлению состояния команд.
        /// </summary>
        /// <remarks> Вызывается перед обновлением состояния команд. </remarks>
        void BeforeUpdateCommands();

        /// <summary>
        /// Для активного навигационного бара устанавливает фокус на VM выбранного объекта.
        /// </summary>
        Task SetFocusByActiveNavigationBar(CancellationToken token);
        
        /// <summary>
        /// Отмечает линки.
        /// </summary>
        /// <param name="complexHierarchyLinkGuids"> Линки, которые нужно отметить </param>
        /// <param name="cancellationToken"> Токен отмены </param>
        /// <param name="complexHierarchyLinks"> Линки, которые ранее были выделены </param>
        Task SetSelectedObjects(
            ICollection<Guid> complexHierarchyLinkGuids,
            CancellationToken cancellationToken,
            ICollection<ComplexHierarchyLink> complexHierarchyLinks = null);

        /// <summary>
        /// Отмечает линки.
        /// </summary>
        /// <param name="complexHierarchyLinks"> Линки, которые нужно отметить </param>
        /// <param name="cancellationToken"> Токен отмены </param>
        Task SetSelectedObjects(
            ICollection<ComplexHierarchyLink> complexHierarchyLinks,
            CancellationToken cancellationToken);

        /// <summary>
        /// Selects the nodes that show the given objects; the token cancels the search for their
        /// nodes.
        /// </summary>
        Task SetSelectedObjects(ICollection<ReferenceObject> referenceObjects, CancellationToken cancellationToken);

        /// <summary>
        /// Builds the property panel for the focused node; it is asynchronous because the panel may
        /// need data that is not loaded yet.
        /// </summary>
        Task<IPropertyPanel> GetPropertyPanelInstance(IHierarchicalDataObjectViewModel focusedObject, CancellationToken cancellationToken);
        /// <summary>
        /// Resets the cached state of the nodes that show the given object, so they are rebuilt on
        /// the next load.
        /// </summary>
        void Reset(ReferenceObject referenceObject);

        /// <summary>
        /// Добавляет в вид объекты.
        /// </summary>
        Task AddToView(
            ReferenceObjectWithLink[] objects, 
            IDataObjectViewModel insertTarget,
            SelroLia.DOCs.IoC.Infrastructure.Enums.DragDrop.InsertPosition insertPosition,
            bool useInsertIndex, 
            bool selectObjects, 
            CancellationToken cancellationToken);

        /// <summary>
        /// Opens variable editing; the result tells the caller whether the values changed and the
        /// structure needs a reload.
        /// </summary>
        Task<bool> EditVariables();
    }

    /// <summary>
    /// Интерфейс, описывающий информацию о родителе в структуре объектов.
    /// </summary>
    public interface IParentInfo : IEquatable<IParentInfo>
    {
        /// <summary>
        /// Получает значение родительского узла.
        /// </summary>
        object ParentValue { get; }

        /// <summary>
        /// Получает родительский узел.
        /// </summary>
        DesktopObjectWithLink Parent { get; }

        /// <summary>
        /// Получает группу родительского узла.
        /// </summary>
        StructureGroup GroupOfParent { get; }

        /// <summary>
        /// Получает источник несвязанного родителя.
        /// </summary>
        IParentInfo Source { get; }
    }
}
