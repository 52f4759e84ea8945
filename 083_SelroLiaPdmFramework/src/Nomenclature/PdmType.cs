/*
 * Holds a document type's name, the name of that type in an application and its nomenclature type,
 * all set once by the constructor and read-only afterwards.
 */
using System;

namespace SelroLia.PdmFramework.Nomenclature
{
    /// <summary>
    /// Новый тип документа, не существующий ранее в Docs.
    /// </summary>
    public class PdmType
    {
        public String Name { get; }
        public String NameOfTypeInApplication { get; }
        public String NomenclatureType { get; }

        public PdmType(String name, String nameOfTypeInApplication, String nomenclatureType)
        {
            Name = name;
            NameOfTypeInApplication = nameOfTypeInApplication;
            NomenclatureType = nomenclatureType;
        }
    }
}
