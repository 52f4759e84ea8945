using System;
using System.Xml;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration.Variables;

namespace SelroLia.DOCs.Model.Processes.Events.Serialization
{
    /// <summary>
    /// Описывает данные, содержащие информацию об обработчике, использующем переменную, для присвоения значения - выражения,
    /// вычисляемого при наступлении события.
    /// </summary>
    [Serializable]
    public class VariableExpressionHandlerData : VariableHandlerData
    {
        private const string _expressionString = "Expression";

        /// <summary>
        /// Инициализирует экземпляр типа <see cref="VariableExpressionHandlerData"/>.
        /// </summary>
        public VariableExpressionHandlerData()
        {
        }

        internal VariableExpressionHandlerData(Variable variable)
            : base(variable)
        {
        }

        /// <summary>
        /// Выражение, вычисляемое обработчиком при наступлении события.
        /// </summary>
        [XmlAttribute]
        public string Expression
        {
            get;
            set;
        }

        internal override void WriteXml(XmlWriter writer)
        {
            base.WriteXml(writer);
            // Base attributes are written first. The expression is stored as text and is only
            // evaluated when the event runs.
            writer.WriteStringAttribute(_expressionString, Expression);
        }

        internal override void ReadXml(XmlReader reader)
        {
            base.ReadXml(reader);
            Expression = reader.GetAttribute(_expressionString);
        }
    }
}
