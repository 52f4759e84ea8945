using System;
using System.Xml;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration.Variables;

namespace SelroLia.DOCs.Model.Processes.Events.Serialization
{
    /// <summary>
    /// Описывает данные обработчика события, вычисляющего значение для присвоения переменной.
    /// </summary>
    public abstract class VariableHandlerData : VariableData
    {
        private const string _isChildString = "IsChild";

        /// <summary>
        /// Инициализирует экземпляр типа <see cref="VariableHandlerData"/>.
        /// </summary>
        public VariableHandlerData()
        {
        }

        internal VariableHandlerData(Variable variable)
            : base(variable)
        {
        }

        /// <summary>
        /// Указывает, являются ли переменные из дочерней или родительской создаваемой задачи.
        /// </summary>
        public Boolean? IsChild
        {
            get;
            set;
        }

        internal override void WriteXml(XmlWriter writer)
        {
            base.WriteXml(writer);
            // The nullable writer from SelroLia.DOCs.Common decides how null is stored.
            // GetNullableBoolAttribute must read it back the same way.
            writer.WriteNullableBoolAttribute(_isChildString, IsChild);
        }

        internal override void ReadXml(XmlReader reader)
        {
            base.ReadXml(reader);
            IsChild = reader.GetNullableBoolAttribute(_isChildString);
        }
    }
}
