/*
 * Declares the materials API: selection dialogs and id lookups that return materials, material
 * marks and material sources, plus bundles of physical and visual properties. The dialog-style
 * methods come in pairs, one with an owner handle and one without. Sources expose a tree of folder
 * nodes, each holding nested folders and material nodes, and a material node returns its data as a
 * serialized string. SelectWorkingCopyMaterial reports through a Boolean result and an out
 * parameter.
 */
using System;
using System.Collections.Generic;
using SelroLia.PdmFramework.Nomenclature;
using SelroLia.PdmFramework.Repository;

namespace SelroLia.PdmFramework.Materials
{
    /// <summary>
    /// A read-only material record: identity, names, four denotation strings, and the physical and
    /// visual property bundles.
    /// </summary>
    public interface IMaterial
    {
        System.Guid Guid { get; }

        System.String Name { get; }

        string MaterialMarkName { get; }

        System.String Denotation1 { get; }

        System.String Denotation2 { get; }

        System.String Denotation3 { get; }

        System.String Denotation4 { get; }

        IPDMPhysicalProperties PhysicalProperties { get; }

        IPDMVisualProperties VisualProperties { get; }
    }
    public interface IMaterials
    {
        IMaterial SelectMaterial();
        IMaterial SelectMaterial(IntPtr owner);

        IMaterial GetMaterialById(String id);

        IMaterialMark SelectMaterialMark();
        IMaterialMark SelectMaterialMark(IntPtr owner);

        /// <summary>
        /// Returns a Boolean and hands the chosen data back through the out parameter; as with any
        /// C# out parameter, the implementation must assign it before returning, even when it
        /// returns false.
        /// </summary>
        Boolean SelectWorkingCopyMaterial(IWorkingCopy workingCopy, INomenclatureItem nomenclatureItem, out IMaterialData data);
        Boolean SelectWorkingCopyMaterial(IntPtr owner, IWorkingCopy workingCopy, INomenclatureItem nomenclatureItem, out IMaterialData data);

        IMaterialSource SelectMaterialSource();
        IMaterialSource SelectMaterialSource(IntPtr owner);
        IMaterialSource GetMaterialSource(String Id);
    }

    /// <summary>
    /// Repeats the four denotation fields of IMaterial but refers to the material by a string id
    /// instead of a Guid.
    /// </summary>
    public interface IMaterialData
    {
        System.String Denotation1 { get; }

        System.String Denotation2 { get; }

        System.String Denotation3 { get; }

        System.String Denotation4 { get; }

        System.String MaterialId { get; }
    }

    public interface IPDMPhysicalProperties
    {
        Int32 Type { get; }
        Double Density { get; }
        Double Stress { get; }
        Double CompressionLimit { get; }
        Double YieldStrength { get; }
        Double SpecificHeat { get; }
        Double Elasticity { get; }
        Double Puasson { get; }
        Double Shear { get; }
        Double Expansion { get; }
        Double ThermalConductivity { get; }
    }
    public interface IPDMVisualProperties
    {
        System.String Name { get; }

        System.Int32 AmbientColor { get; }
        System.Int32 DiffuseColor { get; }
        System.Int32 SpecularColor { get; }
        System.Int32 EmissiveColor { get; }

        System.Double Shininess { get; }
        System.Double Reflection { get; }
        System.Double Transparency { get; }
    }

    public interface IMaterialSource
    {
        String Id { get; }
        String Name { get; }

        /// <summary>
        /// Holds the top-level folders and materials; folders nest recursively through
        /// IMaterialFolderNode.
        /// </summary>
        IEnumerable<IMaterialFolderNode> Folders { get; }
        IEnumerable<IMaterialNode> Materials { get; }
    }
    public interface IMaterialFolderNode
    {
        /// <summary>
        ///     Название группы.
        /// </summary>
        String Name { get; }

        /// <summary>
        ///     Вложенные группы.
        /// </summary>
        IEnumerable<IMaterialFolderNode> Folders { get; }

        /// <summary>
        ///     Дочерние материалы.
        /// </summary>
        IEnumerable<IMaterialNode> Materials { get; }
    }
    public interface IMaterialNode
    {
        /// <summary>
        ///     Название материала.
        /// </summary>
        String Name { get; }

        /// <summary>
        ///     Возвращает сериализаванные данные материала.
        /// </summary>
        /// <returns></returns>
        String GetSerializedData();
    }
}
