/*
 * A node in a parsed template tree: it links to its parent and children, holds a source object and
 * an XML node, creates its document node and accepts a visitor.
 */
using System.Collections.Generic;
using System.Xml;
using SelroLia.Reporting.Odt.DocumentNodes;

namespace SelroLia.Reporting.Odt.TemplateNodes
{
	internal interface ITemplateNode
	{
		IDocumentNode Create();
		void Add(ITemplateNode node);
		string Text { get; }
		IList<ITemplateNode> Nodes { get;}
		ISourceObject SourceObject { get; set; }
		void Accept(Visitor visitor);
		ITemplateNode Parent { get; set; }
		IDocumentNode DocumentNode { get; set; }
		XmlNode XmlNode { get; set; }
	}
}
