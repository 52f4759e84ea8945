/*
 * Turns one variable value into a one-element XML fragment and back again. SerializeValueCore
 * writes the type's full name and then either invariant text or an object guid. Both deserializers
 * rely on TryReadValue to get the text and the optional Reference guid. They then use
 * FindComplexType to decide whether the value must be looked up on the server, and
 * ConvertSimpleValue when it does not. The synchronous and asynchronous readers check the cases in
 * the same order: stage, user, then class or reference object found through the reference catalog.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Stages;

namespace SelroLia.DOCs.Model.References.Configurators.Criterias.PossibleValues
{
    /// <summary>
    /// One value as a single Value element. Simple values are written as invariant text; values of
    /// the types that refer to server objects (<see cref="_complexTypes"/>) are written as the
    /// object's guid, with the reference's guid for reference objects and classes, and are found
    /// again through the connection.
    /// </summary>
    internal static partial class VariableValueSerializeManager
    {
        private static string SerializeValueCore(object value, Type variableType, ServerConnection connection)
        {
            var sb = new StringBuilder();
            // Fragment conformance without a declaration makes the result just the Value element,
            // so it can sit inside other XML.
            using (var xmlWriter = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment }))
            {
                xmlWriter.WriteStartElement("Value");
                xmlWriter.WriteAttributeString("Type", variableType.FullName);

                switch (value)
                {
                    // A null value leaves the element empty, and TryReadValue then reports no
                    // value, so it deserializes to null.
                    case null:
                        break;

                    case ReferenceObject referenceObject:
                        // The reference group's guid goes into the Reference attribute, which the
                        // reader passes to ReferenceCatalog.Find before it searches for the
                        // object.
                        xmlWriter.WriteAttributeString("Reference", referenceObject.Reference.ParameterGroup.ReferenceGroup.Guid.ToString());
                        xmlWriter.WriteString(referenceObject.Guid.ToString());
                        break;

                    // For a class, the main group's guid is stored so the class can be found again
                    // in that reference's Classes.
                    case ClassObject classObject:
                        xmlWriter.WriteAttributeString("Reference", classObject.MainGroup.Guid.ToString());
                        xmlWriter.WriteString(classObject.Guid.ToString());
                        break;

                    // Stages have no Reference attribute; they are found by their own guid alone.
                    case Stage stage:
                        xmlWriter.WriteString(stage.Guid.ToString());
                        break;

                    default:
                        // Invariant conversion keeps the text independent of culture: a decimal
                        // 1.5 is written as "1.5" and read back by ConvertFromInvariantString.
                        xmlWriter.WriteString(TypeDescriptor.GetConverter(value.GetType()).ConvertToInvariantString(value));
                        break;
                }

                xmlWriter.WriteEndElement();
                // The return happens before the writer is disposed, so it must be flushed here or
                // the builder could miss buffered output.
                xmlWriter.Flush();
                return sb.ToString();
            }
        }

        private static object DeserializeValueCore(string valueString, string variableTypeString, ServerConnection connection)
        {
            if (!TryReadValue(valueString, out var text, out var referenceGuid))
                return null;

            var complexType = FindComplexType(variableTypeString);
            if (complexType == null)
                return ConvertSimpleValue(text, variableTypeString);

            // Every complex type is stored as a guid; text that is not a guid makes this
            // constructor throw.
            var guid = new Guid(text);
            if (complexType == typeof(Stage))
                return Stage.Find(connection, guid);

            if (complexType == typeof(UserReferenceObject))
                return connection.References.Users.Find(guid);

            // If the reference cannot be found, the class or object cannot be looked up, so the
            // result is null.
            var referenceInfo = connection.ReferenceCatalog.Find(referenceGuid);
            if (referenceInfo == null)
                return null;

            // Every complex type other than stage, user and class is treated as a reference
            // object.
            return complexType == typeof(ClassObject)
                ? referenceInfo.Classes.Find(guid)
                : (object)referenceInfo.CreateReference().Find(guid);
        }

        private static async ValueTask<object> DeserializeValueCoreAsync(string valueString, string variableTypeString, ServerConnection connection, CancellationToken cancellationToken)
        {
            if (!TryReadValue(valueString, out var text, out var referenceGuid))
                return null;

            var complexType = FindComplexType(variableTypeString);
            if (complexType == null)
                return ConvertSimpleValue(text, variableTypeString);

            var guid = new Guid(text);
            if (complexType == typeof(Stage))
                return await Stage.FindAsync(connection, guid, cancellationToken).ConfigureAwait(false);

            // The users reference is first obtained asynchronously and then searched.
            if (complexType == typeof(UserReferenceObject))
                return await (await connection.References.GetUsersAsync(cancellationToken).ConfigureAwait(false)).FindAsync(guid, cancellationToken).ConfigureAwait(false);

            var referenceInfo = connection.ReferenceCatalog.Find(referenceGuid);
            if (referenceInfo == null)
                return null;

            if (complexType == typeof(ClassObject))
                return (await referenceInfo.GetClassesAsync(cancellationToken).ConfigureAwait(false)).Find(guid);

            var reference = await referenceInfo.CreateReferenceAsync(cancellationToken).ConfigureAwait(false);
            return await reference.FindAsync(guid, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// An empty string or an empty Value element stands for no value.
        /// </summary>
        private static bool TryReadValue(string valueString, out string text, out Guid referenceGuid)
        {
            text = null;
            referenceGuid = Guid.Empty;

            if (String.IsNullOrEmpty(valueString))
                return false;

            using (var xmlReader = XmlReader.Create(new StringReader(valueString), new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment }))
            {
                xmlReader.MoveToContent();
                // If the attribute is missing or does not parse, referenceGuid keeps its default;
                // only the class and reference-object cases use it.
                Guid.TryParse(xmlReader.GetAttribute("Reference"), out referenceGuid);
                // An empty element yields null text, and the method then returns false.
                text = xmlReader.IsEmptyElement ? null : xmlReader.ReadElementContentAsString();
            }

            return !String.IsNullOrEmpty(text);
        }

        /// <summary>
        /// The complex type the variable's type is or derives from, found by full name among the
        /// known complex types and their subclasses in the model.
        /// </summary>
        private static Type FindComplexType(string variableTypeString)
        {
            // An exact match in the list is tried first; otherwise the name is looked up in the
            // model assembly, and false makes that return null instead of throwing.
            var type = _complexTypes.FirstOrDefault(t => t.FullName == variableTypeString)
                ?? typeof(ReferenceObject).Assembly.GetType(variableTypeString, false);

            // LastOrDefault takes the last matching entry, so when a type derives from two listed
            // types, the one later in _complexTypes decides how the value is read.
            return type == null ? null : _complexTypes.LastOrDefault(t => t.IsAssignableFrom(type));
        }

        private static object ConvertSimpleValue(string text, string variableTypeString)
        {
            // A name that cannot be resolved falls back to string, whose converter returns the
            // text unchanged.
            var type = Type.GetType(variableTypeString, false) ?? typeof(string);
            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
        }
    }
}
