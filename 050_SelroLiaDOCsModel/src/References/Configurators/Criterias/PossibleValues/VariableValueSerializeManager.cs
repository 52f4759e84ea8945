/*
 * Turns configuration variable values into XML strings and back, both for single values and for
 * arrays. The array methods wrap each element, serialized by SerializeValueCore, in an Array
 * element whose Type attribute names the element type. They read an array back by passing each
 * child element's outer XML to DeserializeValueCore, and the async path does the same with
 * cancellation checks. Whole Variable objects go through Variable.Serialize and
 * Variable.Deserialize as XML fragments without a declaration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration.Variables;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Stages;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.References.Configurators;

namespace SelroLia.DOCs.Model.References.Configurators.Criterias.PossibleValues
{
    #region Класс VariableValueSerializeManager

    internal static partial class VariableValueSerializeManager
    {
        public static string Serialize(ConfigurationVariable configurationVariable, object value)
        {
            // The variable's IsArray flag picks the array or single-value format; both use the
            // connection of the variable's reference.
            return configurationVariable.IsArray ? 
                SerializeArrayValueCore(value, configurationVariable.VariableType, configurationVariable.Reference.Connection) : 
                SerializeValueCore(value, configurationVariable.VariableType, configurationVariable.Reference.Connection);
        }

        public static object Deserialize(string valueString, string variableTypeString, bool isArray, ServerConnection connection)
        {
            // For arrays variableTypeString is not used, because the element type is read from the
            // Array element's own Type attribute.
            return isArray ? DeserializeArrayValueCore(valueString, connection) : DeserializeValueCore(valueString, variableTypeString, connection);
        }

        public static ValueTask<object> DeserializeAsync(string valueString, string variableTypeString, bool isArray, ServerConnection connection, CancellationToken cancellationToken)
        {
            // Same dispatch as Deserialize, with the token passed on to the async readers.
            return isArray ? DeserializeArrayValueCoreAsync(valueString, connection, cancellationToken) : DeserializeValueCoreAsync(valueString, variableTypeString, connection, cancellationToken);
        }

        public static object DeserializeDefaultValue(ConfigurationVariable variable)
        {
            // Parses the stored default with the variable's own type name, so a default is read
            // the same way as a saved value.
            return variable.IsArray ? 
                DeserializeArrayValueCore(variable.DefaultValue.Value, variable.Reference.Connection) : 
                DeserializeValueCore(variable.DefaultValue.Value, variable.VariableType.FullName, variable.Reference.Connection);
        }

        public static string SerializeVariableData(Variable variable)
        {
            var sb = new StringBuilder();
            using (var xmlWriter = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                Variable.Serialize(variable, xmlWriter);
                // Flush must come before ToString, because the return value is taken before the
                // using block disposes the writer and unflushed output would be missing.
                xmlWriter.Flush();
                return sb.ToString();
            }
        }

        public static Variable DeserializeVariableData(string filterData, ServerConnection connection)
        {
            // Empty data means no variable, so null is returned without parsing.
            if (filterData.IsEmpty())
                return null;

            using (var xmlReader = XmlReader.Create(new StringReader(filterData), new XmlReaderSettings()))
                return Variable.Deserialize(xmlReader, connection);
        }

        public static string SerializePossibleValues(ConfigurationVariable configurationVariable, IEnumerable<object> value)
        {
            // Possible values are always stored in array format, whatever the variable's IsArray
            // flag says.
            return SerializeArrayValueCore(value, configurationVariable.VariableType, configurationVariable.Reference.Connection);
        }

        public static IEnumerable<object> DeserializePossibleValues(ConfigurationVariable configurationVariable)
        {
            // Returns null when no possible values are stored, since the array reader returns null
            // for empty input.
            return (IEnumerable<object>) DeserializeArrayValueCore(configurationVariable.PossibleVariableValues.Value, configurationVariable.Reference.Connection);
        }

        private static string SerializeArrayValueCore(object value, Type variableType, ServerConnection connection)
        {
            // A value that is not enumerable serializes to an empty string, not to an empty Array
            // element.
            if (!(value is IEnumerable enumerable))
                return string.Empty;

            var enumerator = enumerable.GetEnumerator();

            var sb = new StringBuilder();
            using (var xmlWriter = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                xmlWriter.WriteStartElement("Array");
                // Records the element type so the reader can parse the elements without the
                // variable definition; for example, three values of type T give an Array element
                // whose Type is T's full name, with three serialized children.
                xmlWriter.WriteAttributeString("Type", variableType.FullName);

                while (enumerator.MoveNext())
                {
                    var valueString = SerializeValueCore(enumerator.Current, variableType, connection);
                    xmlWriter.WriteOuterXml(valueString);
                }

                xmlWriter.WriteEndElement();
                xmlWriter.Flush();
                return sb.ToString();
            }
        }

        private static object DeserializeArrayValueCore(string valueString, ServerConnection connection)
        {
            // Empty input gives null, while an Array element with no children gives an empty list.
            if (valueString.IsEmpty())
                return null;

            using (var xmlReader = XmlReader.Create(new StringReader(valueString), new XmlReaderSettings()))
            {
                var result = new List<object>();

                while (xmlReader.Read())
                {
                    // Skips every node until an Array start tag; if there are several Array
                    // elements, their items all go into one result list.
                    if (xmlReader.NodeType != XmlNodeType.Element || xmlReader.Name != "Array")
                        continue;

                    var type = Type.GetType(xmlReader.GetAttribute("Type"));
                    // Steps onto the first child so ReadOuterXml starts on an element.
                    xmlReader.Read();

                    var valueOuterXml = xmlReader.ReadOuterXml();

                    // ReadOuterXml returns each element whole and moves past it, and it returns an
                    // empty string once the reader reaches the closing Array tag, which ends the
                    // loop.
                    while (!valueOuterXml.IsEmpty())
                    {
                        var value = DeserializeValueCore(valueOuterXml, type.FullName, connection);
                        result.Add(value);
                        valueOuterXml = xmlReader.ReadOuterXml();
                    }
                }

                return result;
            }
        }

        private static async ValueTask<object> DeserializeArrayValueCoreAsync(string valueString, ServerConnection connection, CancellationToken cancellationToken)
        {
            if (valueString.IsEmpty())
                return null;

            using (var xmlReader = XmlReader.Create(new StringReader(valueString), new XmlReaderSettings()))
            {
                var result = new List<object>();

                while (xmlReader.Read())
                {
                    // Cancellation is checked before each node and returns null instead of
                    // throwing; inside the element loop the token is only passed on to
                    // DeserializeValueCoreAsync.
                    if (cancellationToken.IsCancellationRequested)
                        return null;
                
                    if (xmlReader.NodeType != XmlNodeType.Element || xmlReader.Name != "Array")
                        continue;

                    var typeString = xmlReader.GetAttribute("Type");
                    var type = Type.GetType(typeString);
                    xmlReader.Read();

                    var valueOuterXml = xmlReader.ReadOuterXml();

                    while (!valueOuterXml.IsEmpty())
                    {
                        var value = await DeserializeValueCoreAsync(valueOuterXml, type.FullName, connection, cancellationToken).ConfigureAwait(false);
                        result.Add(value);
                        valueOuterXml = xmlReader.ReadOuterXml();
                    }
                }

                return result;
            }
        }

        private static List<Type> _complexTypes = new List<Type>
        {
            typeof(ReferenceObject),
            typeof(UserReferenceObject),
            typeof(Stage),
            typeof(ClassObject)
        };
    }

    #endregion
}
