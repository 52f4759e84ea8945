/*
 * Criterion whose value is a list of product option values, stored as XML. Serialize groups the
 * values by their option and writes one ProductOption element per option, each holding one
 * OptionValue element per value. The two deserializers read that XML back, one with Find and one
 * with FindAsync, and otherwise run the same steps. The resulting list is copied to and from
 * ConfigurationSettings.OptionValues and ApplyOptionValues.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Nomenclature;

namespace SelroLia.DOCs.References.Configurators
{
    public class OptionsCriteria : SystemCriteria
    {
        internal OptionsCriteria(ConfigurationCriteriasReference reference) : base(reference)
        {
        }

        internal override object DeserializeValue(string valueString)
        {
            // Empty text means no selection and yields null; any XML, even one with no values,
            // yields a list.
            if (valueString.IsEmpty())
                return null;

            var settings = new XmlReaderSettings();

            using (XmlReader reader = XmlReader.Create(new StringReader(valueString), settings))
            {
                // The candidates are all possible values of every option found, while
                // optionValueGuid collects the chosen Guids; the two are matched only after the
                // whole document is read.
                List<ProductOptionValuesReferenceObject> allOptionValues = new List<ProductOptionValuesReferenceObject>();
                List<Guid> optionValueGuid = new List<Guid>();
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "ProductOption")
                        {
                            Guid productOptionGuid;
                            // A ProductOption without a parseable Guid attribute, or whose option
                            // is not found, adds no candidates, so its chosen values are left out
                            // of the result.
                            if (Guid.TryParse(reader.GetAttribute("Guid"), out productOptionGuid))
                            {
                                // WARNING: Синхронный вызов метода вместо productOption = Connection.ProductOptions.Find(productOptionGuid), 
                                // который может выполнятся очень долго в ситуациях, когда 
                                // на сервере включено разграничение доступа, и авторизованному
                                // пользователю запрещен доступ к данной справочной информации
                                var productOption = Reference.Connection.References.ProductOptions.Find(productOptionGuid);
                                if (productOption != null)
                                    allOptionValues.AddRange(productOption.PossibleOptionValues.OfType<ProductOptionValuesReferenceObject>());
                            }
                        }
                        else if (reader.Name == "OptionValue" && reader.Read())
                        {
                            Guid optionValue;
                            // The preceding Read moved from the OptionValue element to its text
                            // node, so Value is the Guid text; an empty element leaves the reader
                            // on its end tag, whose empty Value fails to parse and is skipped.
                            if (Guid.TryParse(reader.Value, out optionValue))
                                optionValueGuid.Add(optionValue);
                        }
                    }
                }
                // Keeps the candidates whose Guid was listed, in the order of the options and
                // their possible values rather than the order in the XML; a chosen Guid is matched
                // against every collected option, not only the one it was nested under.
                return allOptionValues.Where(o => optionValueGuid.Contains(o.Guid)).ToList();
            }
        }
        internal override async ValueTask<object> DeserializeValueAsync(string valueString, CancellationToken cancellationToken)
        {
            if (valueString.IsEmpty())
                return null;

            var settings = new XmlReaderSettings();

            using (XmlReader reader = XmlReader.Create(new StringReader(valueString), settings))
            {
                List<ProductOptionValuesReferenceObject> allOptionValues = new List<ProductOptionValuesReferenceObject>();
                List<Guid> optionValueGuid = new List<Guid>();
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "ProductOption")
                        {
                            Guid productOptionGuid;
                            if (Guid.TryParse(reader.GetAttribute("Guid"), out productOptionGuid))
                            {
                                var productOption = await Reference.Connection.References.ProductOptions.FindAsync(productOptionGuid, cancellationToken).ConfigureAwait(false);
                                if (productOption != null)
                                    allOptionValues.AddRange(productOption.PossibleOptionValues.OfType<ProductOptionValuesReferenceObject>());
                            }
                        }
                        else if (reader.Name == "OptionValue" && reader.Read())
                        {
                            Guid optionValue;
                            if (Guid.TryParse(reader.Value, out optionValue))
                                optionValueGuid.Add(optionValue);
                        }
                    }
                }
                return allOptionValues.Where(o => optionValueGuid.Contains(o.Guid)).ToList();
            }
        }
        internal override string SerializeValue(object value)
        {
            // Any value other than a List of option values, including null, serializes to an empty
            // string, which deserializes back to null.
            var optionValues = value as List<ProductOptionValuesReferenceObject>;
            if (optionValues != null)
                return Serialize(optionValues);
            else
                return string.Empty;
        }
        public override void ApplyToConfigurationSettings(ConfigurationSettings configurationSettings, object value, bool apply)
        {
            configurationSettings.ApplyOptionValues = apply;

            var optionValues = value as List<ProductOptionValuesReferenceObject>;
            // A list replaces the settings collection by assignment; any other value empties the
            // existing collection in place instead of assigning null.
            if (optionValues != null)
                configurationSettings.OptionValues = optionValues;
            else
                configurationSettings.OptionValues.Clear();
        }
        public override object GetValueFromConfigurationSettings(ConfigurationSettings configurationSettings, out bool apply)
        {
            apply = configurationSettings.ApplyOptionValues;

            // An empty collection is reported as null, matching what deserializing an empty string
            // returns.
            if (configurationSettings.OptionValues.IsEmpty())
                return null;
            else
                return configurationSettings.OptionValues;
        }

        public static string Serialize(List<ProductOptionValuesReferenceObject> optionValues)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            // Without the declaration, the text starts at the root element. For example, value
            // Guid V of option Guid P gives <ProductOptions><ProductOption
            // Guid="P"><OptionValue>V</OptionValue></ProductOption></ProductOptions>, and an empty
            // list gives <ProductOptions />, which deserializes to an empty list.
            settings.OmitXmlDeclaration = true;
            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                writer.WriteStartElement("ProductOptions");
                foreach (var group in optionValues.GroupBy(o => o.Option))
                {
                    writer.WriteStartElement("ProductOption");
                    writer.WriteAttributeString("Guid", group.Key.Guid.ToString());
                    foreach (var option in group)
                    {
                        writer.WriteStartElement("OptionValue");
                        writer.WriteValue(option.Guid.ToString());
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                // The string is taken inside the using block, before the writer is disposed, so
                // Flush is needed to push buffered output into the StringBuilder.
                writer.Flush();
                return sb.ToString();
            }
        }
    }
}
