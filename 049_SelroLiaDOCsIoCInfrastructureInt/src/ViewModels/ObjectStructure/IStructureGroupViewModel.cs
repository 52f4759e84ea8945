using SelroLia.DOCs.Model.ObjectStructure;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.ObjectStructure
{
    /// <summary>
    /// Интерфейс, описывающий группу параметров.
    /// </summary>
    public interface IStructureGroupViewModel
    {
        /// <summary>
        /// Получает <see cref="ParameterGroup"/>.
        /// </summary>
        ParameterGroup ParameterGroup { get; }

        /// <summary>
        /// Получает <see cref="SelroLia.DOCs.Model.ObjectStructure.StructureGroup"/>.
        /// </summary>
        StructureGroup StructureGroup { get; }

        /// <summary>
        /// Получает <see cref="SelroLia.DOCs.Model.ObjectStructure.StructureGroup"/>параметра, к которому относится текущая группа.
        /// </summary>
        StructureGroup ParentStructureGroup { get; }

        /// <summary>
        /// Получает родителей, которые относятся к то же группе, что и <see cref="ParameterGroup"/>.
        /// </summary>
        IParentInfo[] Parents { get; }
    }
}
