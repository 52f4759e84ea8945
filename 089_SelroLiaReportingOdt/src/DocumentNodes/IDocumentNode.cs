/*
 * Contracts for document nodes: each carries a settable number, an XML node and text; paragraphs
 * can also set their text, and tables collect rows.
 */
using System.Collections.Generic;
using System.Xml;

namespace SelroLia.Reporting.Odt.DocumentNodes
{
	internal interface IDocumentNode
	{
		int Number { get; set; }
		XmlNode XmlNode { get; }
		string GetText();
	}

	internal interface IParagraphNode : IDocumentNode
	{
		void SetText(string text);
	}

	internal interface ITableNode : IDocumentNode
	{
		IList<RowNode> Rows { get; }

		void AddRow(RowNode row);
	}
}
