/*
 * Holds one choice for a custom configuration criterion: the criterion, the chosen possible value,
 * whether it applies, and the values entered for that value's variables. WriteXml stores the
 * configurator, criterion and possible value as Guids, plus each variable as serialized text.
 * ReadXml and ReadXmlAsync resolve those Guids back through the server connection in the same
 * order and rebuild the variable values with VariableValueSerializeManager. Equality is defined
 * through a hash of the possible value's Guid and the string forms of the variable values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.References.Configurators.Criterias;
using SelroLia.DOCs.Model.References.Configurators.Criterias.PossibleValues;
using SelroLia.DOCs.References.Configurators;

namespace SelroLia.DOCs.Model.References.Configurators
{

    #region Класс CustomCriteriaValue

    public class CustomCriteriaValue : IXmlSerializable
    {
        /// <summary>
        /// Reading resolves Guids through this connection, so only instances made with the
        /// connection constructor can look up a stored configurator.
        /// </summary>
        private readonly ServerConnection _connection;
        /// <summary>
        /// Optional; when it is supplied, it takes precedence over the configurator named in the
        /// XML.
        /// </summary>
        private Configurator _configurator;

        public CustomCriteriaValue()
        {
        }

        public CustomCriteriaValue(ServerConnection connection, Configurator configurator = null)
        {
            _connection = connection;
            _configurator = configurator;
        }

        #region Свойства

        /// <summary>
        /// Пользовательский критерий
        /// </summary>
        public CustomCriteria Criteria { get; set; }

        /// <summary>
        /// Признак применения значений
        /// </summary>
        public bool Apply { get; set; }

        /// <summary>
        /// Значение критерия
        /// </summary>
        public PossibleValue Value { get; set; }

        /// <summary>
        /// Значения, выбранные пользователем в выпадающих списках
        /// </summary>
        public Dictionary<string, object> VariableValues { get; set; } = new Dictionary<string, object>();

        #endregion

        #region IXmlSerializable

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Clearing first makes a repeated read replace the variable values rather than add to
            // them.
            VariableValues.Clear();

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // The Read in each Guid branch moves onto the text node, whose Value holds the
                    // Guid string.
                    if (reader.Name == "Configurator" && reader.Read())
                    {
                        // A configurator given to the constructor wins, and the stored Guid is
                        // then ignored.
                        if (_configurator == null)
                            _configurator = _connection.References.Configurators.Find(new Guid(reader.Value));
                    }
                    else if (reader.Name == "CustomCriteria" && reader.Read() && _configurator != null)
                    {
                        // Looked up only after a configurator is known, and PossibleValue only
                        // after this criterion, which is the order WriteXml writes them in; a
                        // criterion of another kind becomes null.
                        Criteria = _configurator.ConfigurationCriterias.Reference.Find(new Guid(reader.Value)) as CustomCriteria;
                    }
                    else if (reader.Name == "PossibleValue" && reader.Read() && Criteria != null)
                    {
                        Value = Criteria.PossibleValues.Reference.Find(new Guid(reader.Value)) as PossibleValue;
                        if (Value != null)
                            Value.LoadConfigurationTerms();
                    }
                    else if (reader.Name == "Variable")
                    {
                        var variableName = reader.GetAttribute("Name");
                        var typeString = reader.GetAttribute("Type");
                        var isArray = reader.GetBoolAttribute("IsArray");
                        reader.Read();
                        // The text node holds the string that WriteXml wrote with WriteValue,
                        // already unescaped by the reader.
                        var value = VariableValueSerializeManager.Deserialize(reader.Value, typeString, isArray, _connection);
                        // Dictionary.Add throws if the same variable name appears twice.
                        VariableValues.Add(variableName, value);
                    }
                    else if (reader.Name == "Apply" && reader.Read() && bool.TryParse(reader.Value, out var apply))
                    {
                        // bool.ToString writes True or False and TryParse ignores case, so the
                        // flag round-trips; text that does not parse leaves Apply unchanged.
                        Apply = apply;
                    }
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // Nothing is written unless the possible value sits under a custom criterion, which in
            // turn sits under a configurator; the Criteria property itself is not consulted.
            if (!(Value?.MasterObject is CustomCriteria criteria))
                return;

            if (!(criteria.MasterObject is Configurator configurator))
                return;

            writer.WriteElementString("Configurator", configurator.Guid.ToString());
            writer.WriteElementString("CustomCriteria", criteria.Guid.ToString());
            writer.WriteElementString("PossibleValue", Value.Guid.ToString());
            writer.WriteElementString("Apply", Apply.ToString());

            foreach (var variableValue in VariableValues)
            {
                // Finds the variable definition by walking from the configurator to the criterion
                // with the same Guid, then to the possible value with the same Guid, then to the
                // variable with the entry's name; entries with no such definition are left out of
                // the XML.
                var variable = configurator.ConfigurationCriterias.AsList
                    .Where(c => c.Guid == criteria.Guid)
                    .OfType<CustomCriteria>()
                    .FirstOrDefault()?.PossibleValues.AsList
                        .FirstOrDefault(pv => pv.Guid == Value.Guid)?.ConfigurationVariables.AsList
                        .FirstOrDefault(v => v.VariableName == variableValue.Key);
                if (variable != null)
                {
                    writer.WriteStartElement("Variable");
                    writer.WriteStringAttribute("Name", variableValue.Key);
                    writer.WriteStringAttribute("Type", variable.VariableType.FullName);
                    writer.WriteStringAttribute("IsArray", variable.IsArray.ToString());
                    // The serialized value, which is itself XML for arrays, is written as escaped
                    // text content rather than as child elements.
                    writer.WriteValue(VariableValueSerializeManager.Serialize(variable, variableValue.Value));
                    writer.WriteEndElement();
                }
            }
        }

        #endregion

        public override int GetHashCode()
        {
            // Folds the possible value's Guid, then each variable name and the ToString of its
            // value, into a running hash with multiplier 0x18D (397); for example, with only Value
            // set the result is 157609 XOR the Guid's hash.
            var hash = 0x00018D;

            // ReSharper disable NonReadonlyMemberInGetHashCode
            if (Value != null)
                hash = (hash * 0x00018D) ^ Value.Guid.GetHashCode();

            // A null variable value still contributes its name; only the value step is skipped.
            if (!VariableValues.IsNullOrEmpty())
            {
                foreach (var variableValue in VariableValues)
                {
                    hash = (hash * 0x00018D) ^ variableValue.Key.ToString().GetHashCode();

                    if (variableValue.Value != null)
                        hash = (hash * 0x00018D) ^ variableValue.Value.ToString().GetHashCode();
                }
            }
            // ReSharper restore NonReadonlyMemberInGetHashCode

            return hash;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is CustomCriteriaValue criteriaValue))
                return false;

            // Two instances are equal exactly when their hashes match, so the Criteria property,
            // the Apply flag and anything about a value beyond its string form play no part.
            return GetHashCode() == criteriaValue.GetHashCode();
        }

        #region Реализация асинхронных методов

        #region Чтение из XML

        /// <summary>
        /// Async counterpart of ReadXml with the same element order and rules; it stops without an
        /// error when cancellation is requested before a node and keeps whatever was read so far.
        /// </summary>
        internal async ValueTask ReadXmlAsync(XmlReader reader, CancellationToken cancellationToken)
        {
            VariableValues.Clear();

            while (reader.Read())
            {
                if (cancellationToken.IsCancellationRequested)
                    return;

                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "Configurator" && reader.Read())
                    {
                        if (_configurator == null)
                        {
                            var configurator = await _connection.References.Configurators.FindAsync(new Guid(reader.Value), cancellationToken).ConfigureAwait(false);
                            _configurator = configurator;
                        }
                    }
                    else if (reader.Name == "CustomCriteria" && reader.Read() && _configurator != null)
                    {
                        var configurationCriteria = await _configurator.ConfigurationCriterias.Reference.FindAsync(new Guid(reader.Value), cancellationToken).ConfigureAwait(false);
                        Criteria = configurationCriteria as CustomCriteria;
                    }
                    else if (reader.Name == "PossibleValue" && reader.Read() && Criteria != null)
                    {
                        var possibleValue = await Criteria.PossibleValues.Reference.FindAsync(new Guid(reader.Value), cancellationToken).ConfigureAwait(false);
                        Value = possibleValue as PossibleValue;
                        if (Value != null)
                            await Value.LoadConfigurationTermsAsync(cancellationToken).ConfigureAwait(false);
                    }
                    else if (reader.Name == "Variable")
                    {
                        var variableName = reader.GetAttribute("Name");
                        var typeString = reader.GetAttribute("Type");
                        var isArray = reader.GetBoolAttribute("IsArray");
                        reader.Read();
                        var value = await VariableValueSerializeManager.DeserializeAsync(reader.Value, typeString, isArray, _connection, cancellationToken).ConfigureAwait(false);
                        VariableValues.Add(variableName, value);
                    }
                    else if (reader.Name == "Apply" && reader.Read() && bool.TryParse(reader.Value, out var apply))
                    {
                        Apply = apply;
                    }
                }
            }
        }

        #endregion

        #endregion
    }

    #endregion
}
