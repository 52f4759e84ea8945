using System;
using System.Xml;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Model.Processes.Events.Serialization
{
    /// <summary>
    /// Описывает данные входной точки макроса.
    /// </summary>
    [Serializable]
    public sealed class MacroEntryPointData
    {
        private const string _macroGuidString = "MacroGuid";
        private const string _entryPointString = "EntryPoint";

        /// <summary>
        /// Инициализирует экземпляр типа <see cref="MacroEntryPointData"/>.
        /// </summary>
        public MacroEntryPointData()
        {
        }

        /// <summary>
        /// Идентификатор макроса, который будет выполнен обработчиком при наступлении события.
        /// </summary>
        [XmlAttribute]
        public Guid MacroGuid
        {
            get;
            set;
        }
        
        /// <summary>
        /// Имя процедуры макроса, которая является входной точкой.
        /// </summary>
        [XmlAttribute]
        public string EntryPoint
        {
            get;
            set;
        }

        /// <summary>
        /// Attribute names must match ReadXml exactly, or the values will not survive a round trip.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            writer.WriteAttribute(_macroGuidString, MacroGuid);
            writer.WriteStringAttribute(_entryPointString, EntryPoint);
        }

        internal void ReadXml(XmlReader reader)
        {
            // GetGuidAttribute is a helper from SelroLia.DOCs.Common, and its handling of a
            // missing or invalid value is defined there.
            MacroGuid = reader.GetGuidAttribute(_macroGuidString);
            EntryPoint = reader.GetAttribute(_entryPointString);
        }
    }
}
