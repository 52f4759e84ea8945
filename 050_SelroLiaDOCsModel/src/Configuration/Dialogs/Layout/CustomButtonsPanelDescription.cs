/*
 * Describes a custom buttons panel: a Control element typed CustomButtonsPanel, with properties
 * for a source type, a global parameter name, user values, a macro source and a symbol height.
 */
using System;
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
	public class CustomButtonsPanelDescription : ItemDescription
	{
		internal const string CustomButtonsPanelString = "CustomButtonsPanel";
		public CustomButtonsSourceType SelectedType { get; set; }
		public String GlobalParameterName { get; set; }
		public String UserValues { get; set; }
		public String MacroSource { get; set; }
		public Double SymbolHeight { get; set; }

		protected override XElement GetXmlElementInstance()
		{
			return new XElement(ControlString, new XAttribute(TypeString, CustomButtonsPanelString));
		}
	}
}
