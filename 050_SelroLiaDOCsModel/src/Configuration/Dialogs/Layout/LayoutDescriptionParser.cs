/*
 * Turns a stored layout XML document into a tree of PageDescription and item description objects.
 * The byte overload decodes the bytes to text and passes them to the string overload. The string
 * overload parses the XML, reads Width and Height from a root element named Page, and hands the
 * root's children to SetPageElements. SetPageElements walks those children in document order and
 * builds one description for each recognised Control element, chosen by its Type attribute. Each
 * description fills itself through ReadXmlElement and is appended to the current group, with
 * recursion for Items wrappers, Group controls and the tabs of a TabbedGroup. Control types it
 * does not know are offered to an optional caller-supplied factory at the top level of the page,
 * and are otherwise dropped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    /// <summary>
    /// Holds no state: every member is static and works only on its arguments.
    /// </summary>
    public class LayoutDescriptionParser
    {
        /// <summary>
        /// Decodes the bytes with StreamReader, which takes the encoding from a byte-order mark and
        /// otherwise reads UTF-8, then delegates to the string overload without an item factory.
        /// Null or zero-length input returns null before any decoding is done.
        /// </summary>
        public static PageDescription GetDescription(byte[] data)
        {
            if (data == null || data.Length == 0)
                return null;

            string xml;
            using (MemoryStream stream = new MemoryStream(data))
            using (StreamReader reader = new StreamReader(stream))
            {
                xml = reader.ReadToEnd();
            }

            // A buffer that holds nothing but a byte-order mark decodes to an empty string and
            // returns null here.
            if (string.IsNullOrEmpty(xml))
                return null;

            // No factory is passed, so Control types outside the built-in list are skipped for
            // layouts loaded from bytes.
            return GetDescription(xml);
        }

        /// <summary>
        /// Returns null for null or empty text and when the root element is not named Page.
        /// Malformed XML makes XDocument.Parse throw an XmlException instead of returning null. The
        /// optional itemDescriptionCreator receives the Type value of a top-level Control the
        /// built-in switch does not recognise, and may return null to skip that element.
        /// </summary>
        public static PageDescription GetDescription(string xml, Func<string, BaseItemDescription> itemDescriptionCreator = null)
        {
            if (string.IsNullOrEmpty(xml))
                return null;

            // Parse keeps any namespaces, so the checks below compare LocalName and accept Page
            // and its children with or without a namespace.
            XDocument document = XDocument.Parse(xml);

            // An XDocument has exactly one root element, so this loop runs at most once: it
            // returns the page built from a root named Page, or falls through and returns null.
            foreach (XElement xPage in document.Elements())
            {
                if (xPage.Name.LocalName != "Page")
                    continue;

                PageDescription page = new PageDescription();

                foreach (XAttribute attribute in xPage.Attributes())
                {
                    switch (attribute.Name.LocalName)
                    {
                        // Attributes are matched by local name, and any other attributes are
                        // ignored. A value that int.TryParse rejects, such as Width="auto" or a
                        // number above int.MaxValue, leaves the property at the PageDescription
                        // default.
                        case "Width":
                            if (int.TryParse(attribute.Value, out var x))
                                page.Width = x;
                            break;
                        case "Height":
                            if (int.TryParse(attribute.Value, out var h))
                                page.Height = h;
                            break;
                    }
                }

                // The page itself is passed as the root group, so top-level controls land directly
                // in page.Items and a top-level Grid element sets page.Grid.
                SetPageElements(page, xPage.Elements(), itemDescriptionCreator);

                return page;
            }

            return null;
        }

        /// <summary>
        /// Appends to group.Items in document order and never clears the list, so calling it twice
        /// on one group duplicates the items. Elements other than Items, Control and Grid are
        /// ignored, together with everything beneath them.
        /// </summary>
        private static void SetPageElements(GroupDescription group, IEnumerable<XElement> elements, Func<string, BaseItemDescription> itemDescriptionCreator = null)
        {
            foreach (var xItem in elements)
            {
                switch (xItem.Name.LocalName)
                {
                    // Items is only a wrapper: its children are added to the same group, so a
                    // Control inside Items gives the same result as a bare Control. The recursion
                    // passes a null factory, so custom Control types inside the wrapper are not
                    // offered to itemDescriptionCreator.
                    case "Items":
                        SetPageElements(group, xItem.Elements(), null);
                        break;
                    case "Control":
                        // Each Control element is expected to carry a Type attribute naming the
                        // kind of item, and that value alone decides which description class is
                        // built.
                        var attributeType = xItem.Attribute("Type");
                        // The Type value is compared by ordinal, case-sensitive equality, so
                        // "label" or "Label " falls through to the default branch. Every case
                        // follows the same order: create the description, let it read its own
                        // attributes and child elements through ReadXmlElement, then append it, so
                        // items keep their XML order.
                        switch (attributeType.Value)
                        {
                            case "Splitter":
                                var itemSplitter = new SplitterDescription();
                                itemSplitter.ReadXmlElement(xItem);
                                group.Items.Add(itemSplitter);
                                break;
                            case "EmptySpace":
                                var itemSpace = new EmptySpaceDescription();
                                itemSpace.ReadXmlElement(xItem);
                                group.Items.Add(itemSpace);
                                break;
                            case "Separator":
                                var itemSeparator = new SeparatorDescription();
                                itemSeparator.ReadXmlElement(xItem);
                                group.Items.Add(itemSeparator);
                                break;
                            case "Label":
                                var itemLabel = new LabelDescription();
                                itemLabel.ReadXmlElement(xItem);
                                group.Items.Add(itemLabel);
                                break;
                            case "Button":
                                var itemButton = new ButtonDescription();
                                itemButton.ReadXmlElement(xItem);
                                group.Items.Add(itemButton);
                                break;
                            case "CheckBox":
                                var itemCheckBox = new CheckBoxDescription();
                                itemCheckBox.ReadXmlElement(xItem);
                                group.Items.Add(itemCheckBox);
                                break;
                            case "Parameter":
                                var itemParameter = new ParameterDescription();
                                itemParameter.ReadXmlElement(xItem);
                                group.Items.Add(itemParameter);
                                break;
                            case "HierarchyParameter":
                                var itemHierarchyParameter = new HierarchyParameterDescription();
                                itemHierarchyParameter.ReadXmlElement(xItem);
                                group.Items.Add(itemHierarchyParameter);
                                break;
                            case "LinkParameter":
                                var itemLinkParameter = new LinkParameterDescription();
                                itemLinkParameter.ReadXmlElement(xItem);
                                group.Items.Add(itemLinkParameter);
                                break;
                            // Both link kinds share the Type value held in
                            // LinkDescription.LinkString. The LinkType attribute then picks the
                            // class, matching the XmlLinkType that each subclass writes in
                            // GetXmlElementInstance, so a saved link reads back as the same
                            // subclass.
                            case LinkDescription.LinkString:
                                var attributeLinkType = xItem.Attribute(LinkDescription.LinkTypeString);
                                BaseItemDescription linkItem = null;
                                switch (attributeLinkType.Value)
                                {
                                    case LinkDescription.ToOneString:
                                        linkItem = new LinkToOneDescription();
                                        break;
                                    case LinkDescription.ToManyString:
                                        linkItem = new LinkToManyDescription();
                                        break;
                                }
                                linkItem.ReadXmlElement(xItem);
                                group.Items.Add(linkItem);
                                break;
                            case "FileObjectPreview":
                                var itemFileObjectPreview = new FileObjectPreviewDescription();
                                itemFileObjectPreview.ReadXmlElement(xItem);
                                group.Items.Add(itemFileObjectPreview);
                                break;
                            case "LinkedFileObjectPreview":
                                var itemLinkedFileObjectPreview = new LinkedFileObjectPreviewDescription();
                                itemLinkedFileObjectPreview.ReadXmlElement(xItem);
                                group.Items.Add(itemLinkedFileObjectPreview);
                                break;
                            case "FilePreviewDescription":
                                var itemFilePreview = new FilePreviewDescription();
                                itemFilePreview.ReadXmlElement(xItem);
                                group.Items.Add(itemFilePreview);
                                break;
                            case "ReportPreview":
                                var itemReportPreview = new ReportPreviewDescription();
                                itemReportPreview.ReadXmlElement(xItem);
                                group.Items.Add(itemReportPreview);
                                break;
                            case "ReferenceWindow":
                                var itemReferenceWindow = new ReferenceWindowDescription();
                                itemReferenceWindow.ReadXmlElement(xItem);
                                group.Items.Add(itemReferenceWindow);
                                break;
                            case "SystemWindow":
                                var itemSystemWindow = new SystemWindowDescription();
                                itemSystemWindow.ReadXmlElement(xItem);
                                group.Items.Add(itemSystemWindow);
                                break;
                            case "PropertyWindow":
                                var itemPropertyWindow = new PropertyWindowDescription();
                                itemPropertyWindow.ReadXmlElement(xItem);
                                group.Items.Add(itemPropertyWindow);
                                break;
                            case "Memo":
                                var itemMemo = new MemoDescription();
                                itemMemo.ReadXmlElement(xItem);
                                group.Items.Add(itemMemo);
                                break;
                            case "Image":
                                var itemImage = new ImageDescription();
                                itemImage.ReadXmlElement(xItem);
                                group.Items.Add(itemImage);
                                break;
                            // The group is appended before its children are parsed. Items holds
                            // the object itself, so children added by the recursive call below
                            // still appear in the parent's tree.
                            case "Group":
                                var itemGroup = new GroupDescription();
                                itemGroup.ReadXmlElement(xItem);
                                group.Items.Add(itemGroup);
                                // The group's own children go through the same dispatch, so groups
                                // nest to any depth. Each nested Items, Control or Grid element
                                // attaches to itemGroup, not to the outer group.
                                SetPageElements(itemGroup, xItem.Elements(), null);
                                break;
                            case "TabbedGroup":
                                var itemTabbedGroup = new TabbedGroupDescription();
                                itemTabbedGroup.ReadXmlElement(xItem);
                                // Only direct children that are Control elements with Type Group
                                // become tabs, and each is marked IsTab before it reads its XML.
                                // This loop does not process any other children of the TabbedGroup
                                // element, a Grid included.
                                foreach (var xTab in xItem.Elements())
                                    if (xTab.Name.LocalName == "Control" &&
                                        xTab.Attribute("Type").Value ==
                                        "Group")
                                    {
                                        var tab = new GroupDescription {IsTab = true};
                                        tab.ReadXmlElement(xTab);
                                        itemTabbedGroup.Tabs.Add(tab);
                                        // Each tab's contents are dispatched with the tab as the
                                        // group, so controls inside a tab belong to that tab and
                                        // not to the TabbedGroup.
                                        SetPageElements(tab, xTab.Elements(), null);
                                    }

                                // Unlike a plain Group, the tabbed group is appended only after
                                // all its tabs have been built.
                                group.Items.Add(itemTabbedGroup);
                                break;
                            case "Diagram":
                                var itemDiagram = new DiagramDescription();
                                itemDiagram.ReadXmlElement(xItem);
                                group.Items.Add(itemDiagram);
                                break;
                            case "ObjectStructure":
                                var itemObjectStructure = new ObjectStructureDescription();
                                itemObjectStructure.ReadXmlElement(xItem);
                                group.Items.Add(itemObjectStructure);
                                break;
                            case "ObjectSearch":
                                var itemObjectSearch = new ObjectSearchDescription();
                                itemObjectSearch.ReadXmlElement(xItem);
                                group.Items.Add(itemObjectSearch);
                                break;
                            case "ObjectStructurePropertyPanel":
                                var itemObjectStructurePropertyPanel =
                                    new ObjectStructurePropertyPanelDescription();
                                itemObjectStructurePropertyPanel.ReadXmlElement(xItem);
                                group.Items.Add(itemObjectStructurePropertyPanel);
                                break;
                            case "Scheme":
                                var itemScheme = new SchemeDescription();
                                itemScheme.ReadXmlElement(xItem);
                                group.Items.Add(itemScheme);
                                break;
                            case "SchemeElementMarkup":
                                var itemElementMarkup = new SchemeElementMarkupDescription();
                                itemElementMarkup.ReadXmlElement(xItem);
                                group.Items.Add(itemElementMarkup);
                                break;
                            case "ObjectMatching":
                                var itemObjectMatching = new ObjectMatchingDescription();
                                itemObjectMatching.ReadXmlElement(xItem);
                                group.Items.Add(itemObjectMatching);
                                break;
                            case "UserItem":
                                var itemUserItem = new UserItemDescription();
                                itemUserItem.ReadXmlElement(xItem);
                                group.Items.Add(itemUserItem);
                                break;
                            case "Relationship":
                                var itemRelationship = new RelationshipDescription();
                                itemRelationship.ReadXmlElement(xItem);
                                group.Items.Add(itemRelationship);
                                break;
                            case "ObjectRevisions":
                                var itemObjectRevisions = new ObjectRevisionsDescription();
                                itemObjectRevisions.ReadXmlElement(xItem);
                                group.Items.Add(itemObjectRevisions);
                                break;
                            case "RelationshipTable":
                                var itemRelationshipTable = new RelationshipTableDescription();
                                itemRelationshipTable.ReadXmlElement(xItem);
                                group.Items.Add(itemRelationshipTable);
                                break;
                            // This long Type value is a separate case from UserSelectObjectsButton
                            // further down, and it builds a different description class.
                            case "AssociatedMailItemsPageControlUserSelectObjectsButton":
                                var itemAssociatedMailItemsPage = new AssociatedMailItemsPageDescription();
                                itemAssociatedMailItemsPage.ReadXmlElement(xItem);
                                group.Items.Add(itemAssociatedMailItemsPage);
                                break;
                            case "Calendar":
                                var calendar = new CalendarDescription();
                                calendar.ReadXmlElement(xItem);
                                group.Items.Add(calendar);
                                break;
                            case "CustomButtonsPanel":
                                var itemCustomButtonsPanel = new CustomButtonsPanelDescription();
                                itemCustomButtonsPanel.ReadXmlElement(xItem);
                                group.Items.Add(itemCustomButtonsPanel);
                                break;
                            case "EntrancesLayout":
                                var itemEntrancesLayout = new EntrancesLayoutItemDescription();
                                itemEntrancesLayout.ReadXmlElement(xItem);
                                group.Items.Add(itemEntrancesLayout);
                                break;
                            case "ExtendedParametersList":
                                var idescription = new ExtendedParametersListDescription();
                                idescription.ReadXmlElement(xItem);
                                group.Items.Add(idescription);
                                break;
                            // HierarchyParameters is a Type value distinct from HierarchyParameter
                            // above, and it maps to its own description class.
                            case "HierarchyParameters":
                                var itemHierarchyParameters = new HierarchyParametersDescription();
                                itemHierarchyParameters.ReadXmlElement(xItem);
                                group.Items.Add(itemHierarchyParameters);
                                break;
                            case "Mail":
                                var itemMail = new MailLayoutDescription();
                                itemMail.ReadXmlElement(xItem);
                                group.Items.Add(itemMail);
                                break;
                            case "ModificationSettings":
                                var itemModificationSettings = new ModificationSettingsDescription();
                                itemModificationSettings.ReadXmlElement(xItem);
                                group.Items.Add(itemModificationSettings);
                                break;
                            case "NomenclatureVariantsLayout":
                                var itemBomVariantsLayout = new ModificationSettingsDescription();
                                itemBomVariantsLayout.ReadXmlElement(xItem);
                                group.Items.Add(itemBomVariantsLayout);
                                break;
                            case "ObjectApplicability":
                                var itemObjectApplicability = new ObjectApplicabilityDescription();
                                itemObjectApplicability.ReadXmlElement(xItem);
                                group.Items.Add(itemObjectApplicability);
                                break;
                            case "ObjectDiagram":
                                var itemObjectDiagram = new ObjectDiagramDescription();
                                itemObjectDiagram.ReadXmlElement(xItem);
                                group.Items.Add(itemObjectDiagram);
                                break;
                            case "ObjectInAnyReferenceLink":
                                var itemObservedObject = new ObjectInAnyReferenceLinkDescription();
                                itemObservedObject.ReadXmlElement(xItem);
                                group.Items.Add(itemObservedObject);
                                break;
                            case "ObjectStagesList":
                                var itemObjectStagesList = new ObjectStagesListDescription();
                                itemObjectStagesList.ReadXmlElement(xItem);
                                group.Items.Add(itemObjectStagesList);
                                break;
                            case "ObjectInstancesLayout":
                                var itemObjectInstancesLayout = new ObjectInstancesLayoutItemDescription();
                                itemObjectInstancesLayout.ReadXmlElement(xItem);
                                group.Items.Add(itemObjectInstancesLayout);
                                break;
                            case "ObjectInstanceParameter":
                                var itemObjectInstanceParameter = new ObjectInstanceParameterDescription();
                                itemObjectInstanceParameter.ReadXmlElement(xItem);
                                group.Items.Add(itemObjectInstanceParameter);
                                break;
                            case "ProcessLocalVariable":
                                var itemProcessLocalVariable = new ProcessLocalVariableDescription();
                                itemProcessLocalVariable.ReadXmlElement(xItem);
                                group.Items.Add(itemProcessLocalVariable);
                                break;
                            case "ProcessMonitor":
                                var itemProcessMonitor = new ProcessMonitorDescription();
                                itemProcessMonitor.ReadXmlElement(xItem);
                                group.Items.Add(itemProcessMonitor);
                                break;
                            case "ProcessVariable":
                                var itemProcessVariable = new ProcessVariableDescription();
                                itemProcessVariable.ReadXmlElement(xItem);
                                group.Items.Add(itemProcessVariable);
                                break;
                            case "ProjectEditor":
                                var itemProjectEditor = new ProjectEditorDescription();
                                itemProjectEditor.ReadXmlElement(xItem);
                                group.Items.Add(itemProjectEditor);
                                break;
                            case "RemarksFilter":
                                var itemRemarks = new RemarksDescription();
                                itemRemarks.ReadXmlElement(xItem);
                                group.Items.Add(itemRemarks);
                                break;
                            case "Signatures":
                                var itemSignatures = new SignaturesDescription();
                                itemSignatures.ReadXmlElement(xItem);
                                group.Items.Add(itemSignatures);
                                break;
                            case "TargetRevisionStructure":
                                var itemTargetRevisionStructure = new TargetRevisionStructureDescription();
                                itemTargetRevisionStructure.ReadXmlElement(xItem);
                                group.Items.Add(itemTargetRevisionStructure);
                                break;
                            case "TimeChart":
                                var itemTimeChart = new TimeChartDescription();
                                itemTimeChart.ReadXmlElement(xItem);
                                group.Items.Add(itemTimeChart);
                                break;
                            case "UserSelectObjectsButton":
                                var itemUserSelectObjectsButton = new UserSelectObjectsButtonDescription();
                                itemUserSelectObjectsButton.ReadXmlElement(xItem);
                                group.Items.Add(itemUserSelectObjectsButton);
                                break;
                            case "Variable":
                                var itemVariable = new VariableDescription();
                                itemVariable.ReadXmlElement(xItem);
                                group.Items.Add(itemVariable);
                                break;
                            case "WebBrowser":
                                var itemWebBrowser = new WebBrowserDescription();
                                itemWebBrowser.ReadXmlElement(xItem);
                                group.Items.Add(itemWebBrowser);
                                break;
                            case "WorkflowProgress":
                                var itemWorkflowProgress = new WorkflowProgressDescription();
                                itemWorkflowProgress.ReadXmlElement(xItem);
                                group.Items.Add(itemWorkflowProgress);
                                break;
                            // Unrecognised Type values arrive here. Without a factory, or when the
                            // factory returns null, the element and everything inside it are
                            // dropped without any error. A description returned by the factory
                            // reads its own XML and is appended like any built-in item.
                            default:
                                if (itemDescriptionCreator != null)
                                {
                                    var itemCustom = itemDescriptionCreator(attributeType.Value);
                                    if (itemCustom != null)
                                    {
                                        itemCustom.ReadXmlElement(xItem);
                                        group.Items.Add(itemCustom);
                                    }
                                }

                                break;
                        }

                        break;
                    // A Grid child sets the group's single Grid property instead of adding an
                    // item. When several Grid elements appear, the last one read replaces the
                    // earlier ones.
                    case "Grid":
                        var grid = new GridDescription();
                        grid.ReadXmlElement(xItem);
                        group.Grid = grid;
                        break;
                }
            }
        }
    }
}
