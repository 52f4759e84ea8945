using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
    /// <summary>
    /// Интерфейс описывающий контроллер для получения классов для окна создания объекта
    /// </summary>
    public interface IClassesDataProvider
    {
        /// <summary>
        /// Connection and reference in which the new object is created.
        /// </summary>
        ServerConnection Connection { get; }

        Reference Reference { get; }

        /// <summary>
        /// Графа является необязательной
        /// </summary>
        ClassObject ParentClass { get; }

        /// <summary>
        /// Текущее усредненное представление графы родительского объекта. Значение может быть null
        /// </summary>
        ParameterGroup ParameterGroup { get; }
    }
}
