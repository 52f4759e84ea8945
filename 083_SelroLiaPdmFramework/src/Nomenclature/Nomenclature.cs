using System;
using System.Collections.Generic;
using SelroLia.PdmFramework.CadPresenter.Events;
using SelroLia.PdmFramework.Commands;
using SelroLia.PdmFramework.Materials;
using SelroLia.PdmFramework.Product;
using SelroLia.PdmFramework.Repository;
using SelroLia.PdmFramework.Structure;
using SelroLia.PdmFramework.TechnicalRequirements;

namespace SelroLia.PdmFramework.Nomenclature
{
    #region PDMParameters
    /// <summary>API PDMNomenclatureReference.dll.</summary>
    public enum PDMParameterType
    {
        /// <summary> Параметр объекта в номенклатуре.</summary>
        Nomenclature = 0,
        /// <summary> Параметр связи.</summary>
        Link = 1,
        /// <summary> Параметр объекта документа.</summary>
        LinkedObject = 2,

        /// <summary> Параметр объекта в номенклатуре.</summary>
        NomenclatureLink = 3,
        /// <summary> Параметр связи.</summary>
        LinkedObjectLink = 4,
    }

    /// <summary>
    /// Kinds of semantic relation between parameters and object types.
    /// </summary>
    public enum PDMParameterRelationType
    {
        /// <summary> Семантическая связь параметров.</summary>
        DocsParameterDescription = 0,
        /// <summary> Семантическая связь между типом объекта DOCs и типом объекта номенклатуры.</summary>
        DocsObjectTypeDescription = 1,
        /// <summary> Семантическая связь  параметров состава.</summary>
        AmountParameterDescription = 2
    }
    #endregion
    #region NomenclatureItem
    /// <summary>
    /// Базовый интерфейс для объектов типа IPDMObject. Поиск объекта по ParentCollection не возможен,
    /// для этой цели используйте объекты следующих интерфейсов IPDMObjectLink и IPDMHierarchyLink.
    /// </summary>
    public interface INomenclatureItem : IEquatable<INomenclatureItem>, IReferenceItem, ITechnicalRequirementSupport
    {
        /// <summary>
        /// Name and Denotation are the same pair that AssemblyItem carries to the CAD side.
        /// </summary>
        string Name { get; }
        string Denotation { get; }
        string VariantName { get; }

        List<IWorkingCopy> LinkedWorkingCopys { get; }

        /// <summary>
        /// Obsolete; use the linked working copies and the selection methods below instead.
        /// </summary>
        [Obsolete] IReferenceItem LinkedObject { get; }

        IWorkingCopy GetSelectedLinkedWorkingCopy();
        IWorkingCopy GetSelectedLinkedWorkingCopy(bool showDialog);
        IWorkingCopy GetSelectedLinkedWorkingCopy(IntPtr owner, bool showDialog);

        IMaterial GetMaterial();

        /// <summary>
        /// GetPosition 
        /// Применяется только к одноранговым элементам. 
        /// Позиция - это число положения в родительском составе для последнего вхождения.
        /// </summary>
        /// <param name="complexHierarchyLink"></param>
        /// <returns></returns>
        int GetPosition(Guid complexHierarchyLink);

        /// <summary>
        /// Gets the position using the parent object rather than a hierarchy link.
        /// </summary>
        int GetPositionByParentObject(Guid parentObject);

        /// <summary>
        /// Дерево сборки.
        /// </summary>
        NomenclatureTreeNode GetAssemblyTree(GetAssemblyOptions options);

        /// <summary>
        /// Выбор с диалогом описания параметров конфигурации.
        /// </summary>
        IParameterDescription SelectConfigurationParameterDescription();
        /// <summary>
        /// Same dialog as the overload above, with a native owner window handle.
        /// </summary>
        IParameterDescription SelectConfigurationParameterDescription(IntPtr owner);
        /// <summary>
        /// Получить описание параметра конфигурации по имени.
        /// </summary>
        IParameterDescription GetConfigurationParameterDescription(String description);

        /// <summary>
        /// Получить объект параметр конфигурации по описанию.
        /// </summary>
        IParameterObject GetConfigurationParameter(IParameterDescription description);

        /// <summary>
        /// name identifies the original file; date is compared with that file's update time.
        /// </summary>
        bool GetOriginalFileUpdateStatus(DateTime date, string name);
        /// <summary>
        /// Links an original file to the CAD file's working copy under the given name.
        /// </summary>
        bool AddLinkedOriginalFile(IWorkingCopy originalWorkingCopy, IWorkingCopy cadFileWorkingCopy, string name);

        /// <summary>
        /// Returns false when the link is not added.
        /// </summary>
        bool AddLinkedFile(IWorkingCopy workingCopy);

        /// <summary>
        /// Добавляет фиксированную версию объекта в базу данных PDM. 
        /// Фиксированная версия - это копия объекта, работа с которой 
        /// происходит с использованием команд CheckOut, CheckIn, UndoCheckOut.
        /// В результате выполнения команды следует отобразить состояние доступа к объекту IsLock == false. 
        /// Если объект доступен, то операция выполняется.
        /// </summary>
        bool CheckIn();

        /// <summary>
        /// Команда используется для контроля доступа к объекту. Начинает работу с фиксированной
        /// версией объекта. Контроль доступа и наличие объекта в базе данных PDM производятся последовательно.
        /// 1. Выполняется проверка объекта на доступность. В случае если объект доступен, то объект становится
        /// закрытым и остается состояние доступа особым, отображает состояние LockState = Lock.
        /// 2. Если объект не имеет копии в клиенте, то производится создание объекта - Add.
        /// 3. Если копия объекта не имеет исходного состояния, то производится обновление копии новой версией
        /// объекта в хранилище. Операции Add и Update могут быть выполнены "недлительными" транзакиями.
        /// </summary>
        bool CheckOut();

        /// <summary>
        /// Отменяет выполнение операции CheckOut. Объект переводится в открытое состояние.
        /// Осуществляется синхронизация состояния объекта в базе данных PDM и состояния объекта,
        /// имеющегося в клиенте PDMObjects.dll.dll. 
        /// 1. Если объект является копией в клиенте и доступ к объекту был закрыт, то выполняется обновление 
        ///    объекта в базе данных PDM и открытие доступа к объекту.
        /// 2. Если объект является копией в клиенте и доступ к объекту открыт, то выполняется синхронизация 
        ///    соответствия хешей и обновление параметров копии состоянием удаленного объекта.
        /// </summary>
        bool UndoCheckOut();

        /// <summary>
        /// Returned separately from GetMaterial; the difference between the two is not stated here.
        /// </summary>
        IMaterial GetMainMaterial();

        /// <summary>
        /// Если значение true, то сборочный элемент соответствует версии объекта. Рабочая копия находится в 
        /// состоянии CheckOut. Если значение false, то рабочая копия может не ссылаться на данный объект PDM 
        /// или находиться вне контроля доступа.
        /// </summary>
        bool IsVersion { get; }

        /// <summary>
        /// Если значение true, то сборочный элемент соответствует базовой версии объекта.
        /// Если значение false, то данный объект не является базовой исходной версией объекта.
        /// </summary>
        bool IsBaseVersion { get; }


        /// <summary>
        /// Current state; the values are listed in NomenclatureItemState.
        /// </summary>
        NomenclatureItemState GetState();
    }

    /// <summary>
    /// Undefined is the first value, so it is the default of this enum.
    /// </summary>
    public enum NomenclatureItemState
    {
        Undefined,
        Lock,
        Edit,
        Free,
        Delete,
    }
    #endregion

    /// <summary>
    /// Embeddable item view that takes part in command hosting through IPdmCommandsRepository.
    /// </summary>
    public interface INomenclatureControl : IPdmCommandsRepository
    {
        System.Windows.Forms.Control Control { get; }

        System.Drawing.Icon Icon { get; }

        /// <summary>
        /// Settings gateway tied to this control.
        /// </summary>
        IConfigurationSettingsGateway ConfigurationSettings { get; }

        void Close();
        void Refresh();

        /// <summary>
        /// A settable delegate, so assigning it replaces the previous handler.
        /// </summary>
        SelectionChangedDelegate<INomenclatureItem> SelectionChanged { get; set; }
        void ChangeSelection(IEnumerable<INomenclatureItem> items);
        /// <summary>
        /// The overload with links also picks specific occurrences, given by hierarchy link guids.
        /// </summary>
        void ChangeSelection(IEnumerable<INomenclatureItem> items, IEnumerable<Guid> links);

    }
    /// <summary>
    /// Returns bool, which gives the handler a way to answer back to the caller.
    /// </summary>
    public delegate bool SelectionChangedDelegate<TItem>(SelectionChangedArgs<TItem> args);

    /// <summary>Причина изменения состояния выделения.</summary>
    public enum SelectionReason
    {
        /// <summary>Не известно.</summary>
        Unknown,

        /// <summary>Действие пользователя.</summary>
        UserAction,

        /// <summary>Инициализация данных.</summary>
        DataInitialized,

        /// <summary>Активация элемента управления.</summary>
        ControlGotFocus
    }
}
