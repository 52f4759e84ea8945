using System;
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    /// <summary>
    /// Элемент управления, связанный с локальной переменной процесса, объявленной на самой форме
    /// вместе с её типом.
    /// </summary>
    /// <remarks>
    /// Written from LayoutDescriptionParser, which reads a Control of type "ProcessLocalVariable"
    /// into it. The type of the local variable is a <see cref="ProcessVariableType"/> (String,
    /// the default, is not written).
    /// </remarks>
    public class ProcessLocalVariableDescription : ProcessVariableDescription
    {
        public const string ProcessLocalVariableString = "ProcessLocalVariable";

        public const string VariableTypeString = "VariableType";

        /// <summary>
        /// Тип значения локальной переменной.
        /// </summary>
        public ProcessVariableType VariableType { get; set; }

        protected override string ControlTypeString => ProcessLocalVariableString;

        protected override void FillXmlElement(XElement element)
        {
            base.FillXmlElement(element);

            AddXmlElement(element, VariableType, VariableTypeString, type => type == ProcessVariableType.String);
        }

        protected internal override void ReadXmlElement(XElement element)
        {
            base.ReadXmlElement(element);

            foreach (XElement item in element.Elements())
            {
                if (item.Name.LocalName == VariableTypeString && Enum.TryParse(item.Value, out ProcessVariableType type))
                {
                    VariableType = type;
                }
            }
        }

        public override void CopyFrom(Description description)
        {
            base.CopyFrom(description);

            if (description is ProcessLocalVariableDescription variable)
            {
                VariableType = variable.VariableType;
            }
        }
    }
}
