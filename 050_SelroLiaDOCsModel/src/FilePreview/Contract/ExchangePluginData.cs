using System.Text.Json;
using System.Text.Json.Serialization;
using System.Runtime.Serialization;

using SelroLia.DOCs.Model.FilePreview.Contract.Models;

namespace SelroLia.DOCs.Model.FilePreview.Contract
{
    /// <summary>
    /// Представляет обертку для сериализации объектов, которые должны быть переданы в плагин
    /// </summary>
    [DataContract]
    public class ExchangePluginData
    {
        /// <summary>
        /// Module and class name together say which plugin type to build from Data; the class is
        /// expected to cast to IPreviewPluginBase.
        /// </summary>
        public ExchangePluginData(string pluginModuleName, string pluginClassName, byte[] data)
        {
            PluginModuleName = pluginModuleName;
            PluginClassName = pluginClassName;
            Data = data;
        }


        /// <summary>
        /// Имя модуля, который содержит реализацию необходимого класса
        /// </summary>
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual string PluginModuleName { get; set; }

        /// <summary>
        /// Полное имя класса, который необходимо привести к IPreviewPluginBase
        /// </summary>
        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual string PluginClassName { get; set; }

        /// <summary>
        /// Данные, которые необходимо преобразовать в объект необходимого класса
        /// </summary>
        [DataMember(Order = 3, EmitDefaultValue = false)]
        public virtual byte[] Data { get; set; }
    }
}
