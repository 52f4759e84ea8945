/*
 * Describes the customizable state of a panel, keyed by a string: its placement, caption,
 * visibility flags and nested panel descriptions.
 */
using System.Collections.Generic;
using System.Security.Permissions;

using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.ObjectProperties;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
  public interface IPanelCustomizationDescription
  {
    string Key { get; set; }
    Location Location { get; set; }
    string CustomizationCaption { get; set; }
    bool Visible { get; set; }
    bool ToolbarVisible { get; set; }
    bool ShowQuickAccessCommand { get; set; }
    /// <summary>
    /// InnerPanels has no setter, so callers change the nested list in place and cannot replace it.
    /// </summary>
    List<IPanelCustomizationDescription> InnerPanels { get; }
    /// <summary>
    /// copyInnerPanels defaults to true, so a call with one argument also asks for the nested
    /// descriptions to be copied.
    /// </summary>
    void CopyFrom(IPanelCustomizationDescription other, bool copyInnerPanels = true);
    string AdditionalCustomization { get; set; }
  }
}
