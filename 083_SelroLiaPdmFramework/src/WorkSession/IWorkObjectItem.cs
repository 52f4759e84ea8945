using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SelroLia.Common.ObjectProperties;
using SelroLia.PdmFramework.CadPresenter.Model;
using SelroLia.PdmFramework.FileRepresentations;
using SelroLia.PdmFramework.Product;
using SelroLia.PdmFramework.Publications;
using SelroLia.PdmFramework.TechnicalRequirements;
using SelroLia.PdmFramework.WorkSession.PMI;
using SelroLia.PdmFramework.WorkSession.Transformations;

namespace SelroLia.PdmFramework.WorkSession
{
    /// <summary>
    /// Kind of work session item. Regular is zero, so it is the default value.
    /// </summary>
    public enum WorkSessionItemType
    {
        Regular = 0,
        Environment = 1,
        PlacementOnly = 2
    }

    /// <summary>
    /// Node of the assembly work session tree. It carries visibility, transformation, edit mode and
    /// product annotations (PMI).
    /// </summary>
    public interface IWorkObjectItem : IPdmPublishableObject, ITechnicalRequirementSupport, IFileRepresentationSupport
    {
        Guid Id { get; }

        /// <summary>
        /// Sort position of the item.
        /// </summary>
        int SortOrder { get; }

        // GUID элемента структуры.
        Guid Reference { get; }

        // GUID справочника с объектом.
        Guid ReferenceObject { get; }

        /// <summary>
        /// Files that belong to this item.
        /// </summary>
        ICollection<String> Files { get; }

        // Родитель.
        IWorkObjectItem Parent { get; }

        // Дочерние объекты.
        ICollection<IWorkObjectItem> Children { get; }

        // Общий вид.
        String Name { get; }

        /// <summary>
        /// IconKey and ContextStatusIconKey are Guid keys, matching the Guid keys of
        /// IWorkSession.IconsStorage.
        /// </summary>
        Guid IconKey { get; }
        Guid ContextStatusIconKey { get; }

        /// <summary>
        /// IsVisible, IsLoaded and IsSemiTransparent have setters and can be changed from outside.
        /// </summary>
        Boolean IsVisible { get; set; }
        // объект загружен
        Boolean IsLoaded { get; set; }
        // элемент компоновки погружен в другой компонетне и является полупрозрачным
        Boolean IsSemiTransparent { get; set; }

        WorkSessionItemType WorkSessionItemType { get; }

        /// <summary>
        /// TransformationData has a setter and can be replaced from outside.
        /// </summary>
        TransformationData TransformationData { get; set; }
        // контексты других систем (в данной версии компоновки - файл CATIA)
        byte[] CadDocumentContext { get; set; }
        // можно перенести в компоновке
        Boolean IsMovable { get; set; }

        // объект можно редактировать
        Boolean IsEditable { get; set; }
        // можно редактировать в контексте сборки
        Boolean IsEditableInAssemblyContext { get; set; }
        // в режиме редактирования
        Boolean IsEditMode { get; }
        // Вторичное представление компонента (в данной версии только для представления CAD - файл JT)
        Boolean IsSecondaryRepresentation { get; }
        // Не содержит детей или содержит только детей, которые должны быть скрыты
        Boolean ChildrenEmptyOrHasOnlyLinkedItems { get; }
        // доступен Reference объект
        Boolean AllowFileLink { get; }

        /// <summary>
        /// Assembly item that corresponds to this node.
        /// </summary>
        AssemblyItem AssemblyItem { get; }

        // Режим редактирования объекта.
        Boolean EnterEditMode();

        /// <summary>
        /// Ends the edit mode started by EnterEditMode; IsEditMode reports the current state.
        /// </summary>
        void EndEditMode();

        /// <summary>
        /// Product annotations stored with the item; compare IWorkSession.AddTemporaryPmi.
        /// </summary>
        ICollection<PmiData> GetPmi();

        /// <summary>
        /// The data is an opaque byte array, typed by the type Guid.
        /// </summary>
        PmiData AddPmi(Guid pmiId, Guid type, byte[] data);

        /// <summary>
        /// Deletes an annotation by id.
        /// </summary>
        void DeletePmi(Guid pmiId);
    }
}
