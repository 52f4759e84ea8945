using System.Collections.Generic;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
    /// <summary>
    /// Интерфейс, описывающий аргументы для создания объекта справочника.
    /// </summary>
    public interface ICreatingReferenceObjectArgs
    {
        /// <summary>
        /// Получает или задает родительский объект для создаваемого. 
        /// </summary>
        ReferenceObject Parent { get; set; }

        /// <summary>
        /// Получает справочник <see cref="Reference"/>, для которого создается объект.
        /// </summary>
        Reference Reference { get; }

        /// <summary>
        /// Класс <see cref="ClassObject"/> для создаваемого объекта.
        /// </summary>
        ClassObject ClassObject { get; }

        /// <summary>
        /// Шаблон <see cref="ReferenceObject"/> для заполнения данными создаваемого объекта.
        /// </summary>
        ReferenceObject Prototype { get; }

        /// <summary>
        /// Набор дополнительных параметров.
        /// </summary>
        Dictionary<string, object> Parameters { get; }
    }
}
