using System.Collections.Generic;

using SelroLia.PdmFramework.Nomenclature;

namespace SelroLia.PdmFramework.Repository
{
    // Это расширенная версия интерфйеса репозитория объекта "Номенклатура"  INomenclatureDataRepository
    public interface INomenclatureDataRepository2 : INomenclatureDataRepository
    {
        /// <summary>
        /// Returns every assembly as a tree node, extending the base repository contract with one
        /// operation.
        /// </summary>
        List<NomenclatureTreeNode> GetAssemblies();
    }
}
