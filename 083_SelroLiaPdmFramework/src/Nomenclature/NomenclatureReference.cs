/*
 * Declares the nomenclature reference API, which joins IReference and IReferenceItemRepository
 * with creation, saving, lookup and assembly-tree operations on nomenclature items. Items can be
 * found by working copy, by Guid, by a collection of logical Guids, or by a dictionary of Guid
 * keys to values, and the single and plural lookups sit side by side. The API also manages
 * application relation profiles and parameter descriptions, and rebuilds an assembly tree node
 * from tree-change event data.
 */
using System.Collections.Generic;
using SelroLia.PdmFramework.CadPresenter.Events;
using SelroLia.PdmFramework.Repository;
using SelroLia.PdmFramework.Structure;
using static SelroLia.PdmFramework.Nomenclature.NomenclatureObjectData;

namespace SelroLia.PdmFramework.Nomenclature
{
    #region NomenclatureReference
    /// <summary>
    /// Интерфейс дескриптора, описывающего ссылку в БД.
    /// Дескриптор получается с помощью метода PDMObjects::Open и 
    /// с помощью функций, возвращающих параметры объекта.
    /// </summary>
    public interface INomenclatureReference : IReference, IReferenceItemRepository
    {
        INomenclatureItem Create();
        bool SaveInNomenclature(NomenclatureSaveParameters saveParameters);
        bool SaveInNomenclature(NomenclatureSaveParameters saveParameters, bool autoCheckIn);
        INomenclatureItem GetFolderToSave();
        IPDMType GetType(TypeEnum type);
        INomenclatureItem GetRootFolder();
        (string, string) GenerateDesignationByClassifier();

        INomenclatureControl CreateControl();
        INomenclatureControl CreateAssemblyControl(INomenclatureItem assembly);

        INomenclatureItem FindNomenclatureItem(IWorkingCopy workingCopy);
        INomenclatureItem[] FindNomenclatureItems(IWorkingCopy workingCopy);
        INomenclatureItem FindNomenclatureItem(System.Guid guid);
        ICollection<INomenclatureItem> FindByLogicalGuid(ICollection<System.Guid> guids);

        /// <summary>
        /// Matches items by a dictionary of Guid keys to values; the plural overload below returns
        /// a List for lookups that can match several items.
        /// </summary>
        INomenclatureItem FindNomenclatureItem(Dictionary<System.Guid, object> uniqueParamsValues);
        List<INomenclatureItem> FindNomenclatureItems(Dictionary<System.Guid, object> uniqueParamsValues);

        string GetFirstRevisionNameFromRevisionNamingRule();
        List<System.Guid> GetUniqeParameters(TypeEnum type);

        //Application relation profiles
        List<PDMApplicationRelationProfile> GetApplicationsProfiles();
        /// <summary>
        /// The optional parameter here defaults to true, but a parameterless overload is also
        /// declared; a call with no arguments binds to that overload, because C# prefers the
        /// candidate that needs no default values filled in.
        /// </summary>
        List<PDMApplicationRelationProfile> GetApplicationsProfiles(bool useCache = true);
        void SetDefaultProfile(PDMApplicationRelationProfile profile);

        IParameterInfo SelectParameterInfo();
        IParameterInfo FindParameterInfo(System.Guid guid);
        IParameterDescription SelectParameterDescription();
        IParameterDescription GetParameterDescription(string description);

        /// <summary>
        /// Takes an existing tree node together with the filter, date and launch flags of the event
        /// data, and returns a node rather than void.
        /// </summary>
        NomenclatureTreeNode UpdateAssemblyTree(NomenclatureTreeNode treeNode,
            AssemblyTreeChangedEventArgs args);
    }

    public interface IPDMType : System.IEquatable<IPDMType>, System.IComparable<IPDMType>
    {
        NomenclatureObjectData.TypeEnum Type { get; }
    }
    #endregion
}
