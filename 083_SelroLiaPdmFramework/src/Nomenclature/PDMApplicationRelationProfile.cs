using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SelroLia.PdmFramework.Repository;


namespace SelroLia.PdmFramework.Nomenclature
{
    /// <summary>
    /// Описывает профиль конструкторской номенклатуры для приложения.
    /// </summary>
    /// <remarks> 
    /// Используется для вычисления значений параметров при обмене данными между  PDM-системой и 
    /// другими приложениями. 
    /// </remarks> 
    public sealed class PDMApplicationRelationProfile : ICloneable
    {
        /// <summary>
        /// Возвращает или задает имя профиля.
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Возвращает или задает наименование приложения.
        /// </summary>
        public String ApplicationName { get; set; }

        /// <summary>
        /// Возвращает или задает файл настроек конструкторской номенклатуры.
        /// </summary>
        public IWorkingCopy EnvironmentSettingsFile { get; set; }

        /// <summary>
        /// Возвращает или задает совокупность правил вычисления значений параметров при обмене данными.
        /// </summary>
        public List<PDMParameterRelation> ParametersRelations { get; set; }

        /// <summary>
        /// Возвращает или задает совокупность правил вычисления значений пользовательских параметров при обмене данными.
        /// </summary>
        public List<PDMParameterAssociation> AssociatedParameters { get; set; }

        /// <summary>
        /// Возвращает или задает идентификатор схемы обмена данными.
        /// Ссылка на объект должна быть передвижной.
        /// </summary>
        public Guid ReferenceForDataExchange { get; set; }
        /// <summary>
        /// Возвращает или задает описание профиля.
        /// </summary>
        public String Description { get; set; }
        /// <summary>
        /// Новые типы документов. SelroLia.PdmFramework.Nomenclature.PdmType
        /// </summary>
        public ICollection<PdmType> PdmTypes { get; set; }

        /// <summary>
        /// Расширения, отфильтровывающие выгружаемые файлы.
        /// </summary>
        public String DownloadableFolders { get; set; }

        /// <summary>
        /// Clone copies this flag like the other values.
        /// </summary>
        public Boolean UseSimplifiedRepresentations { get; set; }

        /// <summary>
        /// The lists are copied into new lists, but their elements and EnvironmentSettingsFile are
        /// shared with the original. A null ParametersRelations, AssociatedParameters or PdmTypes
        /// makes this throw.
        /// </summary>
        public Object Clone()
        {
            return new PDMApplicationRelationProfile()
            {
                Name = Name,
                ApplicationName = ApplicationName,
                ParametersRelations = new List<PDMParameterRelation>( ParametersRelations ),
                AssociatedParameters = new List<PDMParameterAssociation>( AssociatedParameters ),
                Description = Description,
                EnvironmentSettingsFile = EnvironmentSettingsFile,
                ReferenceForDataExchange = ReferenceForDataExchange,
                PdmTypes = new List<PdmType>( PdmTypes ),
                DownloadableFolders = DownloadableFolders,
                UseSimplifiedRepresentations = UseSimplifiedRepresentations
            };
        }
    }
}
