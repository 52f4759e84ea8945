using System;
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    /// <summary>
    /// Элемент управления, связанный с переменной процесса по её имени.
    /// </summary>
    /// <remarks>
    /// Written from LayoutDescriptionParser, which reads a Control of type "ProcessVariable" into
    /// it; its settings follow VariableDescription (name and editable flag, editable by default).
    /// </remarks>
    public class ProcessVariableDescription : ItemDescription
    {
        public const string ProcessVariableString = "ProcessVariable";

        public const string VariableNameString = "Variable";

        public const string EditableString = "Editable";

        public ProcessVariableDescription()
        {
            Editable = true;
        }

        /// <summary>
        /// Имя переменной процесса.
        /// </summary>
        public string VariableName { get; set; }

        /// <summary>
        /// Можно ли изменять значение переменной на форме.
        /// </summary>
        public bool Editable { get; set; }

        /// <summary>
        /// The type attribute the element is written with; derived kinds give their own.
        /// </summary>
        protected virtual string ControlTypeString => ProcessVariableString;

        protected override XElement GetXmlElementInstance()
        {
            return new XElement(ControlString, new XAttribute(TypeString, ControlTypeString));
        }

        protected override void FillXmlElement(XElement element)
        {
            base.FillXmlElement(element);

            AddStringXmlElement(element, VariableName, VariableNameString, String.IsNullOrEmpty);
            AddBooleanXmlElement(element, Editable, EditableString, true);
        }

        protected internal override void ReadXmlElement(XElement element)
        {
            base.ReadXmlElement(element);

            foreach (XElement item in element.Elements())
            {
                switch (item.Name.LocalName)
                {
                    case VariableNameString:
                        VariableName = item.Value;
                        break;

                    case EditableString:
                        if (bool.TryParse(item.Value, out bool editable))
                            Editable = editable;
                        break;
                }
            }
        }

        public override void CopyFrom(Description description)
        {
            base.CopyFrom(description);

            if (description is ProcessVariableDescription variable)
            {
                VariableName = variable.VariableName;
                Editable = variable.Editable;
            }
        }
    }
}
