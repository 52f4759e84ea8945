/*
 * Carries the data of one product, or of one option expression, for building converted
 * applicability objects, and builds the XML condition those objects receive. One constructor sets
 * the project, product, modification and object guid, and the other sets only the option
 * expression.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Helpers.OptionFilter;

namespace SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.DataObjects;

internal class ProductData
{
    /// <summary>
    /// A list rather than a dictionary, so pairs keep their order and may repeat, and each pair
    /// later becomes one option record.
    /// </summary>
    public List<(string Codes, string Denotations)> CodesDictionary { get; } = new();

    public ProductData(
        int projectId,
        int productId,
        string? modificationString,
        Guid objectGuid)
    {
        ProjectId = projectId;
        ProductId = productId;
        ModificationString = modificationString;
        ObjectGuid = objectGuid;
    }

    public ProductData(string optionExpressionString)
    {
        OptionExpressionString = optionExpressionString;
    }

    public int ProjectId { get; set; }

    public int ProductId { get; set; }

    public string? ModificationString { get; set; }

    public Guid ObjectGuid { get; set; }

    public string? OptionExpressionString { get; set; }

    public string? XmlCondition { get; set; }

    /// <summary>
    /// Leaves XmlCondition unchanged when the root of mainConditions has no ExternalTerms child or
    /// when the term writes no text. Otherwise it wraps that element and the term's XML in
    /// OptionsFilter and Terms elements. XDocument.Parse throws on malformed input.
    /// </summary>
    public void GenerateNewXmlConditions(string mainConditions, OptionTerm term)
    {
        var childElement = XDocument.Parse(mainConditions).Root?.Element("ExternalTerms");

        if (childElement is null)
        {
            return;
        }

        var settings = new XmlWriterSettings
        {
            OmitXmlDeclaration = true,
            Indent = true,
            Encoding = Encoding.UTF8
        };

        using (var stringWriter = new StringWriter())
        {
            using (var xmlWriter = XmlWriter.Create(stringWriter, settings))
            {
                term.WriteXml(xmlWriter);
                // The writer buffers its output, so it must be flushed before the string writer's
                // text is read.
                xmlWriter.Flush();

                var optionXmlCondition = stringWriter.ToString();

                if (optionXmlCondition.IsNullOrEmpty())
                {
                    return;
                }

                XmlCondition = "<OptionsFilter>\n" +
                               $"{childElement}\n" +
                               "<Terms>\n" +
                               $"{optionXmlCondition}\n" +
                               "</Terms>\n" +
                               "</OptionsFilter>";
            }
        }
    }

    /// <summary>
    /// Renames ProductsTermGroup tags to Group by plain text replacement, so any attributes on the
    /// tag are kept. The result is stored as XmlCondition without being parsed.
    /// </summary>
    public void UpdateXmlConditions(string conditions)
    {
        var xmlBuilder = CacheStringBuilder.GetBuilder();

        xmlBuilder.Append(conditions);

        xmlBuilder.Replace("<ProductsTermGroup", "<Group");
        xmlBuilder.Replace("</ProductsTermGroup", "</Group");

        XmlCondition = xmlBuilder.ToString();
    }
}
