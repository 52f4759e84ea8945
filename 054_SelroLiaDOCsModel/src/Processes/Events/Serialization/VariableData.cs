/*
 * Base of the handler data classes: keeps a variable's name, type name and array flag and reads
 * and writes them as XML attributes. Subclasses override WriteXml and ReadXml and call the base
 * first.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration.Variables;

namespace SelroLia.DOCs.Model.Processes.Events.Serialization
{
    /// <summary>
    /// Описывает данные переменной.
    /// </summary>
    [Serializable]
    public class VariableData
    {
        private const string _variableString = "Variable";
        private const string _typeString = "Type";
        private const string _isArrayString = "IsArray";

        /// <summary>
        /// Инициализирует экземпляр типа <see cref="VariableData"/>.
        /// </summary>
        public VariableData()
        {
        }

        /// <summary>
        /// Copies the variable's name and array flag and stores its type as a name string from
        /// StringsHelper, so no Type object is kept. A null variable throws.
        /// </summary>
        internal VariableData(Variable variable)
        {
            if (variable is null)
            {
                throw new ArgumentNullException(nameof(variable));
            }

            Variable = variable.Name;
            Type = StringsHelper.GetTypeName(variable.Type);
            IsArray = variable.IsArray;
        }

        /// <summary>
        /// Имя переменной.
        /// </summary>
        [XmlAttribute]
        public string Variable
        {
            get;
            set;
        }

        /// <summary>
        /// Тип передаваемого значения.
        /// </summary>
        [XmlAttribute]
        public string Type
        {
            get;
            set;
        }

        /// <summary>
        /// Является ли переменная массивом.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool IsArray
        {
            get;
            set;
        }

        internal virtual void WriteXml(XmlWriter writer)
        {
            writer.WriteAttribute(_variableString, Variable);
            writer.WriteAttribute(_typeString, Type);
            // false is passed as the default value, the same one ReadXml uses and [DefaultValue]
            // declares.
            writer.WriteAttribute(_isArrayString, IsArray, false);
        }

        internal virtual void ReadXml(XmlReader reader)
        {
            // An absent Variable or Type attribute leaves the property null, since
            // XmlReader.GetAttribute returns null for a missing attribute.
            Variable = reader.GetAttribute(_variableString);
            Type = reader.GetAttribute(_typeString);
            IsArray = reader.GetBoolAttribute(_isArrayString, false);
        }
    }
}
