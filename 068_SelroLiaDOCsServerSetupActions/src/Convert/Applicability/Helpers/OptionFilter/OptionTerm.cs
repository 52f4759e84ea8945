/*
 * Represents one node of an option condition tree: either a group holding child terms or a leaf
 * comparing an option to one or more value Guids. WriteXml wraps the node in a one-element list
 * and passes it to WriteGroup. WriteGroup writes a Group element for each group, recursing into
 * its Terms, and hands each leaf to WriteTerm, which writes an OptionTerm element.
 */
namespace SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Helpers.OptionFilter
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using SelroLia.DOCs.Common.Extensions;

    internal class OptionTerm
    {
        public List<OptionTerm> Terms { get; } = new List<OptionTerm>();

        public Guid Option { get; set; }

        public string Operator { get; set; }

        /// <summary>
        /// Holds "And" or "Or" and says how this node joins the sibling before it.
        /// </summary>
        public string LogicalOperator { get; set; }

        public List<Guid> Values { get; } = new List<Guid>();

        public List<Guid> Products { get; } = new List<Guid>();

        public bool IsGroup { get; set; }

        public void WriteXml(XmlWriter writer)
        {
            WriteGroup(new List<OptionTerm>(1) { this }, writer);
        }

        private void WriteGroup(List<OptionTerm> terms, XmlWriter writer)
        {
            foreach (var subTerm in terms)
            {
                if (subTerm.IsGroup)
                {
                    writer.WriteStartElement("Group");
                    // Only Or is written, because a missing LogicalOperator attribute is read back
                    // as And.
                    if (subTerm.LogicalOperator == "Or")
                        writer.WriteAttributeString("LogicalOperator", "Or");
                    WriteGroup(subTerm.Terms, writer);
                    writer.WriteEndElement();
                }
                else
                {
                    WriteTerm(subTerm, writer);
                }
            }
        }

        private static void WriteTerm(OptionTerm term, XmlWriter writer)
        {
            // A leaf whose Option is Guid.Empty is written as nothing at all.
            if (term.Option == Guid.Empty)
                return;

            writer.WriteStartElement("OptionTerm");
            if (term.LogicalOperator == "Or")
                writer.WriteAttributeString("LogicalOperator", "Or");
            if (term.Operator != null)
                writer.WriteAttributeString("Operator", term.Operator.ToString());
            writer.WriteAttributeString("Option", term.Option.ToString());

            // One value is written as a Value attribute and several as Value child elements under
            // Values. A leaf with no values gets neither.
            if (term.Values.Count == 1)
            {
                writer.WriteAttributeString("Value", term.Values.First().ToString());
            }
            else if (term.Values.Count > 1)
            {
                writer.WriteStartElement("Values");
                foreach (var value in term.Values)
                {
                    writer.WriteElementString("Value", value.ToString());
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }
}
