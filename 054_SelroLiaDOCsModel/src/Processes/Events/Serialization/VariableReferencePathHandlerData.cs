using System;
using System.Xml;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration.Variables;

namespace SelroLia.DOCs.Model.Processes.Events.Serialization
{
    /// <summary>
    /// Описывает данные, содержащие информацию об обработчике, использующем переменную, для присвоения значения - путь к объекту,
    /// вычисляемый при наступлении события.
    /// </summary>
    [Serializable]
    public class VariableReferencePathHandlerData : VariableHandlerData
    {
        private const string _referencePathGuidString = "ReferencePathGuid";
        private const string _referencePathNameString = "ReferencePathName";

        /// <summary>
        /// Инициализирует экземпляр типа <see cref="VariableReferencePathHandlerData"/>.
        /// </summary>
        public VariableReferencePathHandlerData()
        {
        }

        internal VariableReferencePathHandlerData(Variable variable)
            : base(variable)
        {
        }

        /// <summary>
        /// Идентификатор пути к объекту, который необходимо использовать в качестве забиваемого значения при наступлении события.
        /// </summary>
        [XmlAttribute]
        public string ReferencePathGuid
        {
            get;
            set;
        }

        /// <summary>
        /// Имя пути к объекту, который необходимо использовать в качестве забиваемого значения при наступлении события.
        /// </summary>
        [XmlAttribute]
        public string ReferencePathName
        {
            get;
            set;
        }

        internal override void WriteXml(XmlWriter writer)
        {
            base.WriteXml(writer);
            // The name is written next to the Guid, and both are read back as raw strings.
            writer.WriteStringAttribute(_referencePathGuidString, ReferencePathGuid);
            writer.WriteStringAttribute(_referencePathNameString, ReferencePathName);
        }

        internal override void ReadXml(XmlReader reader)
        {
            base.ReadXml(reader);
            ReferencePathGuid = reader.GetAttribute(_referencePathGuidString);
            ReferencePathName = reader.GetAttribute(_referencePathNameString);
        }
    }
}
