namespace SelroLia.DOCs.Resources.Strings
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public partial class Texts
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Texts()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    var temp = new global::System.Resources.ResourceManager("SelroLia.DOCs.Resources.Strings.Texts", typeof(Texts).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        public static string About
        {
            get
            {
                return ResourceManager.GetString("About", resourceCulture);
            }
        }

        public static string AboutApplicationMenuCaption
        {
            get
            {
                return ResourceManager.GetString("AboutApplicationMenuCaption", resourceCulture);
            }
        }

        public static string AboutTitle
        {
            get
            {
                return ResourceManager.GetString("AboutTitle", resourceCulture);
            }
        }

        public static string AbstractClass
        {
            get
            {
                return ResourceManager.GetString("AbstractClass", resourceCulture);
            }
        }

        public static string AbstractClassDetailText
        {
            get
            {
                return ResourceManager.GetString("AbstractClassDetailText", resourceCulture);
            }
        }

        public static string Accept
        {
            get
            {
                return ResourceManager.GetString("Accept", resourceCulture);
            }
        }

        public static string AcceptDateText
        {
            get
            {
                return ResourceManager.GetString("AcceptDateText", resourceCulture);
            }
        }

        public static string AcceptSolutionsCaption
        {
            get
            {
                return ResourceManager.GetString("AcceptSolutionsCaption", resourceCulture);
            }
        }

        public static string AcceptTaskMenuCaption
        {
            get
            {
                return ResourceManager.GetString("AcceptTaskMenuCaption", resourceCulture);
            }
        }

        public static string Access
        {
            get
            {
                return ResourceManager.GetString("Access", resourceCulture);
            }
        }

        public static string AccessAllowed
        {
            get
            {
                return ResourceManager.GetString("AccessAllowed", resourceCulture);
            }
        }

        public static string AccessAssignment
        {
            get
            {
                return ResourceManager.GetString("AccessAssignment", resourceCulture);
            }
        }

        public static string AccessAssignSignature
        {
            get
            {
                return ResourceManager.GetString("AccessAssignSignature", resourceCulture);
            }
        }

        public static string AccessCaption
        {
            get
            {
                return ResourceManager.GetString("AccessCaption", resourceCulture);
            }
        }

        public static string AccessCategoryNameText
        {
            get
            {
                return ResourceManager.GetString("AccessCategoryNameText", resourceCulture);
            }
        }

        public static string AccessChangeClass
        {
            get
            {
                return ResourceManager.GetString("AccessChangeClass", resourceCulture);
            }
        }

        public static string AccessChangedEventName
        {
            get
            {
                return ResourceManager.GetString("AccessChangedEventName", resourceCulture);
            }
        }

        public static string AccessCommandChangeAccess
        {
            get
            {
                return ResourceManager.GetString("AccessCommandChangeAccess", resourceCulture);
            }
        }

        public static string AccessCommandChangeStage
        {
            get
            {
                return ResourceManager.GetString("AccessCommandChangeStage", resourceCulture);
            }
        }

        public static string AccessCommandDelete
        {
            get
            {
                return ResourceManager.GetString("AccessCommandDelete", resourceCulture);
            }
        }

        public static string AccessCommandEditCommonSearchConditions
        {
            get
            {
                return ResourceManager.GetString("AccessCommandEditCommonSearchConditions", resourceCulture);
            }
        }

        public static string AccessCommandEditCommonWorkingPages
        {
            get
            {
                return ResourceManager.GetString("AccessCommandEditCommonWorkingPages", resourceCulture);
            }
        }

        public static string AccessCommandEditPersonalWorkingPages
        {
            get
            {
                return ResourceManager.GetString("AccessCommandEditPersonalWorkingPages", resourceCulture);
            }
        }

        public static string AccessCommandLinkAdd
        {
            get
            {
                return ResourceManager.GetString("AccessCommandLinkAdd", resourceCulture);
            }
        }

        public static string AccessCommandLinkRemove
        {
            get
            {
                return ResourceManager.GetString("AccessCommandLinkRemove", resourceCulture);
            }
        }

        public static string AccessCommandManageServerTasks
        {
            get
            {
                return ResourceManager.GetString("AccessCommandManageServerTasks", resourceCulture);
            }
        }

        public static string AccessCommandObjectClearHistory
        {
            get
            {
                return ResourceManager.GetString("AccessCommandObjectClearHistory", resourceCulture);
            }
        }

        public static string AccessCommandObjectCopy
        {
            get
            {
                return ResourceManager.GetString("AccessCommandObjectCopy", resourceCulture);
            }
        }

        public static string AccessCommandObjectCreateChildren
        {
            get
            {
                return ResourceManager.GetString("AccessCommandObjectCreateChildren", resourceCulture);
            }
        }

        public static string AccessCommandObjectDeleteChildren
        {
            get
            {
                return ResourceManager.GetString("AccessCommandObjectDeleteChildren", resourceCulture);
            }
        }

        public static string AccessCommandObjectEdit
        {
            get
            {
                return ResourceManager.GetString("AccessCommandObjectEdit", resourceCulture);
            }
        }

        public static string AccessCommandObjectPrint
        {
            get
            {
                return ResourceManager.GetString("AccessCommandObjectPrint", resourceCulture);
            }
        }

        public static string AccessCommandObjectRead
        {
            get
            {
                return ResourceManager.GetString("AccessCommandObjectRead", resourceCulture);
            }
        }

        public static string AccessCommandObjectReadHistory
        {
            get
            {
                return ResourceManager.GetString("AccessCommandObjectReadHistory", resourceCulture);
            }
        }

        public static string AccessCommandReferenceChangeExtendedParameters
        {
            get
            {
                return ResourceManager.GetString("AccessCommandReferenceChangeExtendedParameters", resourceCulture);
            }
        }

        public static string AccessCommandReferenceChangeStructure
        {
            get
            {
                return ResourceManager.GetString("AccessCommandReferenceChangeStructure", resourceCulture);
            }
        }

        public static string AccessCommandReferenceDisplay
        {
            get
            {
                return ResourceManager.GetString("AccessCommandReferenceDisplay", resourceCulture);
            }
        }

        public static string AccessCommandReferenceExport
        {
            get
            {
                return ResourceManager.GetString("AccessCommandReferenceExport", resourceCulture);
            }
        }

        public static string AccessCommandReferenceTablePaste
        {
            get
            {
                return ResourceManager.GetString("AccessCommandReferenceTablePaste", resourceCulture);
            }
        }

        public static string AccessCommandSystemCreateReference
        {
            get
            {
                return ResourceManager.GetString("AccessCommandSystemCreateReference", resourceCulture);
            }
        }

        public static string AccessCommandTypeText
        {
            get
            {
                return ResourceManager.GetString("AccessCommandTypeText", resourceCulture);
            }
        }

        public static string AccessCommandUnlimitedValid
        {
            get
            {
                return ResourceManager.GetString("AccessCommandUnlimitedValid", resourceCulture);
            }
        }

        public static string AccessCommandValidChangeAt
        {
            get
            {
                return ResourceManager.GetString("AccessCommandValidChangeAt", resourceCulture);
            }
        }

        public static string AccessCommandValidFrom
        {
            get
            {
                return ResourceManager.GetString("AccessCommandValidFrom", resourceCulture);
            }
        }

        public static string AccessCommandValidUntil
        {
            get
            {
                return ResourceManager.GetString("AccessCommandValidUntil", resourceCulture);
            }
        }

        public static string AccessCommantHasLimit
        {
            get
            {
                return ResourceManager.GetString("AccessCommantHasLimit", resourceCulture);
            }
        }

        public static string AccessCreateDuplicate
        {
            get
            {
                return ResourceManager.GetString("AccessCreateDuplicate", resourceCulture);
            }
        }

        public static string AccessDefinedFor
        {
            get
            {
                return ResourceManager.GetString("AccessDefinedFor", resourceCulture);
            }
        }

        public static string AccessDenied
        {
            get
            {
                return ResourceManager.GetString("AccessDenied", resourceCulture);
            }
        }

        public static string AccessDeniedCaption
        {
            get
            {
                return ResourceManager.GetString("AccessDeniedCaption", resourceCulture);
            }
        }

        public static string AccessDevelopmentCommonPrototypeLinearBusinessProcesses
        {
            get
            {
                return ResourceManager.GetString("AccessDevelopmentCommonPrototypeLinearBusinessProcesses", resourceCulture);
            }
        }

        public static string AccessDirection
        {
            get
            {
                return ResourceManager.GetString("AccessDirection", resourceCulture);
            }
        }

        public static string AccessDirectionCaption
        {
            get
            {
                return ResourceManager.GetString("AccessDirectionCaption", resourceCulture);
            }
        }

        public static string AccessDirectionText
        {
            get
            {
                return ResourceManager.GetString("AccessDirectionText", resourceCulture);
            }
        }

        public static string AccessDisabled
        {
            get
            {
                return ResourceManager.GetString("AccessDisabled", resourceCulture);
            }
        }

        public static string AccessEditCommonCatalogs
        {
            get
            {
                return ResourceManager.GetString("AccessEditCommonCatalogs", resourceCulture);
            }
        }

        public static string AccessEditCommonEventHandlers
        {
            get
            {
                return ResourceManager.GetString("AccessEditCommonEventHandlers", resourceCulture);
            }
        }

        public static string AccessEditCommonFilters
        {
            get
            {
                return ResourceManager.GetString("AccessEditCommonFilters", resourceCulture);
            }
        }

        public static string AccessEditCommonViews
        {
            get
            {
                return ResourceManager.GetString("AccessEditCommonViews", resourceCulture);
            }
        }

        public static string AccessEditMailAccounts
        {
            get
            {
                return ResourceManager.GetString("AccessEditMailAccounts", resourceCulture);
            }
        }

        public static string AccessEditPersonalCatalogs
        {
            get
            {
                return ResourceManager.GetString("AccessEditPersonalCatalogs", resourceCulture);
            }
        }

        public static string AccessEditPersonalEventHandlers
        {
            get
            {
                return ResourceManager.GetString("AccessEditPersonalEventHandlers", resourceCulture);
            }
        }

        public static string AccessEditPersonalFilters
        {
            get
            {
                return ResourceManager.GetString("AccessEditPersonalFilters", resourceCulture);
            }
        }

        public static string AccessEditPersonalSearchConditions
        {
            get
            {
                return ResourceManager.GetString("AccessEditPersonalSearchConditions", resourceCulture);
            }
        }

        public static string AccessEditPersonalViews
        {
            get
            {
                return ResourceManager.GetString("AccessEditPersonalViews", resourceCulture);
            }
        }

        public static string AccessEditSystemConfigurations
        {
            get
            {
                return ResourceManager.GetString("AccessEditSystemConfigurations", resourceCulture);
            }
        }

        public static string AccessEnabled
        {
            get
            {
                return ResourceManager.GetString("AccessEnabled", resourceCulture);
            }
        }

        public static string AccessesCaption
        {
            get
            {
                return ResourceManager.GetString("AccessesCaption", resourceCulture);
            }
        }

        public static string AccessExplicitSet
        {
            get
            {
                return ResourceManager.GetString("AccessExplicitSet", resourceCulture);
            }
        }

        public static string AccessFileFilterName
        {
            get
            {
                return ResourceManager.GetString("AccessFileFilterName", resourceCulture);
            }
        }

        public static string AccessForEditFolder
        {
            get
            {
                return ResourceManager.GetString("AccessForEditFolder", resourceCulture);
            }
        }

        public static string AccessGroup
        {
            get
            {
                return ResourceManager.GetString("AccessGroup", resourceCulture);
            }
        }

        public static string AccessGroupOperations
        {
            get
            {
                return ResourceManager.GetString("AccessGroupOperations", resourceCulture);
            }
        }

        public static string AccessGroupsText
        {
            get
            {
                return ResourceManager.GetString("AccessGroupsText", resourceCulture);
            }
        }

        public static string AccessHiddenInReferenceCatalog
        {
            get
            {
                return ResourceManager.GetString("AccessHiddenInReferenceCatalog", resourceCulture);
            }
        }

        public static string AccessibleAmountText
        {
            get
            {
                return ResourceManager.GetString("AccessibleAmountText", resourceCulture);
            }
        }

        public static string AccessInheritedFrom
        {
            get
            {
                return ResourceManager.GetString("AccessInheritedFrom", resourceCulture);
            }
        }

        public static string AccessManagementText
        {
            get
            {
                return ResourceManager.GetString("AccessManagementText", resourceCulture);
            }
        }

        public static string AccessName
        {
            get
            {
                return ResourceManager.GetString("AccessName", resourceCulture);
            }
        }

        public static string AccessObjectChangeOwner
        {
            get
            {
                return ResourceManager.GetString("AccessObjectChangeOwner", resourceCulture);
            }
        }

        public static string AccessObjectMoving
        {
            get
            {
                return ResourceManager.GetString("AccessObjectMoving", resourceCulture);
            }
        }

        public static string AccessOperations
        {
            get
            {
                return ResourceManager.GetString("AccessOperations", resourceCulture);
            }
        }

        public static string AccessOwnerText
        {
            get
            {
                return ResourceManager.GetString("AccessOwnerText", resourceCulture);
            }
        }

        public static string AccessSelectDialogText
        {
            get
            {
                return ResourceManager.GetString("AccessSelectDialogText", resourceCulture);
            }
        }

        public static string AccessShowInReferenceCatalog
        {
            get
            {
                return ResourceManager.GetString("AccessShowInReferenceCatalog", resourceCulture);
            }
        }

        public static string AccessToAssignmentsExecution
        {
            get
            {
                return ResourceManager.GetString("AccessToAssignmentsExecution", resourceCulture);
            }
        }

        public static string AccessTokenName
        {
            get
            {
                return ResourceManager.GetString("AccessTokenName", resourceCulture);
            }
        }

        public static string AccessToObjects
        {
            get
            {
                return ResourceManager.GetString("AccessToObjects", resourceCulture);
            }
        }

        public static string AccessType
        {
            get
            {
                return ResourceManager.GetString("AccessType", resourceCulture);
            }
        }

        public static string AccessTypeIDText
        {
            get
            {
                return ResourceManager.GetString("AccessTypeIDText", resourceCulture);
            }
        }

        public static string AccessTypeName
        {
            get
            {
                return ResourceManager.GetString("AccessTypeName", resourceCulture);
            }
        }

        public static string AccessTypeProperties
        {
            get
            {
                return ResourceManager.GetString("AccessTypeProperties", resourceCulture);
            }
        }

        public static string AccessTypeWindowCaption
        {
            get
            {
                return ResourceManager.GetString("AccessTypeWindowCaption", resourceCulture);
            }
        }

        public static string AccessUnlockReferenceObject
        {
            get
            {
                return ResourceManager.GetString("AccessUnlockReferenceObject", resourceCulture);
            }
        }

        public static string Account
        {
            get
            {
                return ResourceManager.GetString("Account", resourceCulture);
            }
        }

        public static string AccountFolderText
        {
            get
            {
                return ResourceManager.GetString("AccountFolderText", resourceCulture);
            }
        }

        public static string AccountGroupHeader
        {
            get
            {
                return ResourceManager.GetString("AccountGroupHeader", resourceCulture);
            }
        }

        public static string AccountMailItemsCommandText
        {
            get
            {
                return ResourceManager.GetString("AccountMailItemsCommandText", resourceCulture);
            }
        }

        public static string AccountParameters
        {
            get
            {
                return ResourceManager.GetString("AccountParameters", resourceCulture);
            }
        }

        public static string AccountPropertiesFormatText
        {
            get
            {
                return ResourceManager.GetString("AccountPropertiesFormatText", resourceCulture);
            }
        }

        public static string AccountTemplatePropertiesFormatText
        {
            get
            {
                return ResourceManager.GetString("AccountTemplatePropertiesFormatText", resourceCulture);
            }
        }

        public static string AccountText
        {
            get
            {
                return ResourceManager.GetString("AccountText", resourceCulture);
            }
        }

        public static string AccountWizardProgress
        {
            get
            {
                return ResourceManager.GetString("AccountWizardProgress", resourceCulture);
            }
        }

        public static string AccuracyShort
        {
            get
            {
                return ResourceManager.GetString("AccuracyShort", resourceCulture);
            }
        }

        public static string ActionColumnCaption
        {
            get
            {
                return ResourceManager.GetString("ActionColumnCaption", resourceCulture);
            }
        }

        public static string ActionGroupsMenuCaption
        {
            get
            {
                return ResourceManager.GetString("ActionGroupsMenuCaption", resourceCulture);
            }
        }

        public static string ActionOnDependentAssignments
        {
            get
            {
                return ResourceManager.GetString("ActionOnDependentAssignments", resourceCulture);
            }
        }

        public static string ActionPanelLoading
        {
            get
            {
                return ResourceManager.GetString("ActionPanelLoading", resourceCulture);
            }
        }

        public static string ActionPropertisPageCaption
        {
            get
            {
                return ResourceManager.GetString("ActionPropertisPageCaption", resourceCulture);
            }
        }

        public static string ActionsPanel
        {
            get
            {
                return ResourceManager.GetString("ActionsPanel", resourceCulture);
            }
        }

        public static string ActionsText
        {
            get
            {
                return ResourceManager.GetString("ActionsText", resourceCulture);
            }
        }

        public static string ActionText
        {
            get
            {
                return ResourceManager.GetString("ActionText", resourceCulture);
            }
        }

        public static string ActionTypeText
        {
            get
            {
                return ResourceManager.GetString("ActionTypeText", resourceCulture);
            }
        }

        public static string Activate
        {
            get
            {
                return ResourceManager.GetString("Activate", resourceCulture);
            }
        }

        public static string ActivateMenuCaption
        {
            get
            {
                return ResourceManager.GetString("ActivateMenuCaption", resourceCulture);
            }
        }

        public static string Activating
        {
            get
            {
                return ResourceManager.GetString("Activating", resourceCulture);
            }
        }

        public static string ActiveBarMenuCaption
        {
            get
            {
                return ResourceManager.GetString("ActiveBarMenuCaption", resourceCulture);
            }
        }

        public static string ActiveText
        {
            get
            {
                return ResourceManager.GetString("ActiveText", resourceCulture);
            }
        }

        public static string ActivityDisplayNameDescriptionText
        {
            get
            {
                return ResourceManager.GetString("ActivityDisplayNameDescriptionText", resourceCulture);
            }
        }

        public static string ActivityDisplayNameText
        {
            get
            {
                return ResourceManager.GetString("ActivityDisplayNameText", resourceCulture);
            }
        }

        public static string ActTexts
        {
            get
            {
                return ResourceManager.GetString("ActTexts", resourceCulture);
            }
        }

        public static string ActualDateColumnCaption
        {
            get
            {
                return ResourceManager.GetString("ActualDateColumnCaption", resourceCulture);
            }
        }

        public static string ActualFinishColumnCaption
        {
            get
            {
                return ResourceManager.GetString("ActualFinishColumnCaption", resourceCulture);
            }
        }

        public static string Actualite
        {
            get
            {
                return ResourceManager.GetString("Actualite", resourceCulture);
            }
        }

        public static string ActualRevisionText
        {
            get
            {
                return ResourceManager.GetString("ActualRevisionText", resourceCulture);
            }
        }

        public static string AddActionToStringText
        {
            get
            {
                return ResourceManager.GetString("AddActionToStringText", resourceCulture);
            }
        }

        public static string AddAllChildrenObjects
        {
            get
            {
                return ResourceManager.GetString("AddAllChildrenObjects", resourceCulture);
            }
        }

        public static string AddAllChildrenObjectsCaption
        {
            get
            {
                return ResourceManager.GetString("AddAllChildrenObjectsCaption", resourceCulture);
            }
        }

        public static string AddAndReplace
        {
            get
            {
                return ResourceManager.GetString("AddAndReplace", resourceCulture);
            }
        }

        public static string AddApplicabilityIntervalCommandCaption
        {
            get
            {
                return ResourceManager.GetString("AddApplicabilityIntervalCommandCaption", resourceCulture);
            }
        }

        public static string AddAroundCommandText
        {
            get
            {
                return ResourceManager.GetString("AddAroundCommandText", resourceCulture);
            }
        }

        public static string AddCharacteristics
        {
            get
            {
                return ResourceManager.GetString("AddCharacteristics", resourceCulture);
            }
        }

        public static string AddCharacteristicsNearText
        {
            get
            {
                return ResourceManager.GetString("AddCharacteristicsNearText", resourceCulture);
            }
        }

        public static string AddChildrenLinksCaption
        {
            get
            {
                return ResourceManager.GetString("AddChildrenLinksCaption", resourceCulture);
            }
        }

        public static string AddChildrenObjectsCaption
        {
            get
            {
                return ResourceManager.GetString("AddChildrenObjectsCaption", resourceCulture);
            }
        }

        public static string AddColumn
        {
            get
            {
                return ResourceManager.GetString("AddColumn", resourceCulture);
            }
        }

        public static string AddCommandText
        {
            get
            {
                return ResourceManager.GetString("AddCommandText", resourceCulture);
            }
        }

        public static string AddConfigSettinsFilterToAllPaths
        {
            get
            {
                return ResourceManager.GetString("AddConfigSettinsFilterToAllPaths", resourceCulture);
            }
        }

        public static string AddConnectionCommandText
        {
            get
            {
                return ResourceManager.GetString("AddConnectionCommandText", resourceCulture);
            }
        }

        public static string AddDataText
        {
            get
            {
                return ResourceManager.GetString("AddDataText", resourceCulture);
            }
        }

        public static string AddDefault
        {
            get
            {
                return ResourceManager.GetString("AddDefault", resourceCulture);
            }
        }

        public static string AddDependents
        {
            get
            {
                return ResourceManager.GetString("AddDependents", resourceCulture);
            }
        }

        public static string AddDictionary
        {
            get
            {
                return ResourceManager.GetString("AddDictionary", resourceCulture);
            }
        }

        public static string AddDocument
        {
            get
            {
                return ResourceManager.GetString("AddDocument", resourceCulture);
            }
        }

        public static string AddDomainUsersIfSIDExistsDlgDescription
        {
            get
            {
                return ResourceManager.GetString("AddDomainUsersIfSIDExistsDlgDescription", resourceCulture);
            }
        }

        public static string AddDomainUsersMenuCaption
        {
            get
            {
                return ResourceManager.GetString("AddDomainUsersMenuCaption", resourceCulture);
            }
        }

        public static string AddDomainUsersMenuHint
        {
            get
            {
                return ResourceManager.GetString("AddDomainUsersMenuHint", resourceCulture);
            }
        }

        public static string AddedApplicabilityText
        {
            get
            {
                return ResourceManager.GetString("AddedApplicabilityText", resourceCulture);
            }
        }

        public static string AddedConditionText
        {
            get
            {
                return ResourceManager.GetString("AddedConditionText", resourceCulture);
            }
        }

        public static string AddedText
        {
            get
            {
                return ResourceManager.GetString("AddedText", resourceCulture);
            }
        }

        public static string AddEmbeddedFileMenuCaption
        {
            get
            {
                return ResourceManager.GetString("AddEmbeddedFileMenuCaption", resourceCulture);
            }
        }

        public static string AddEmpty
        {
            get
            {
                return ResourceManager.GetString("AddEmpty", resourceCulture);
            }
        }

        public static string AddExecutorsMenuCaption
        {
            get
            {
                return ResourceManager.GetString("AddExecutorsMenuCaption", resourceCulture);
            }
        }

        public static string AddExtendedParameterAliasMenuCaption
        {
            get
            {
                return ResourceManager.GetString("AddExtendedParameterAliasMenuCaption", resourceCulture);
            }
        }

        public static string AddExtendedParameterAliasToClassMenuCaption
        {
            get
            {
                return ResourceManager.GetString("AddExtendedParameterAliasToClassMenuCaption", resourceCulture);
            }
        }

        public static string AddExtMailAccauntCommandCaption
        {
            get
            {
                return ResourceManager.GetString("AddExtMailAccauntCommandCaption", resourceCulture);
            }
        }

        public static string AddFileCheckInText
        {
            get
            {
                return ResourceManager.GetString("AddFileCheckInText", resourceCulture);
            }
        }

        public static string AddFileExtensionsCaption
        {
            get
            {
                return ResourceManager.GetString("AddFileExtensionsCaption", resourceCulture);
            }
        }

        public static string AddFileMenuCaption
        {
            get
            {
                return ResourceManager.GetString("AddFileMenuCaption", resourceCulture);
            }
        }

        public static string AddFileMenuHint
        {
            get
            {
                return ResourceManager.GetString("AddFileMenuHint", resourceCulture);
            }
        }

        public static string AddFilePreviewerDialogCaption
        {
            get
            {
                return ResourceManager.GetString("AddFilePreviewerDialogCaption", resourceCulture);
            }
        }

        public static string AddFilePreviewerDialogFilter
        {
            get
            {
                return ResourceManager.GetString("AddFilePreviewerDialogFilter", resourceCulture);
            }
        }

        public static string AddFilePreviewerHintText
        {
            get
            {
                return ResourceManager.GetString("AddFilePreviewerHintText", resourceCulture);
            }
        }

        public static string AddFiles
        {
            get
            {
                return ResourceManager.GetString("AddFiles", resourceCulture);
            }
        }

        public static string AddFileToChildrenCaption
        {
            get
            {
                return ResourceManager.GetString("AddFileToChildrenCaption", resourceCulture);
            }
        }

        public static string AddFilteringConditionByComputedColumn
        {
            get
            {
                return ResourceManager.GetString("AddFilteringConditionByComputedColumn", resourceCulture);
            }
        }

        public static string AddFromConditionAllValues
        {
            get
            {
                return ResourceManager.GetString("AddFromConditionAllValues", resourceCulture);
            }
        }

        public static string AddFromReference
        {
            get
            {
                return ResourceManager.GetString("AddFromReference", resourceCulture);
            }
        }

        public static string AddFromTTDictionary
        {
            get
            {
                return ResourceManager.GetString("AddFromTTDictionary", resourceCulture);
            }
        }

        public static string AddGroupMenuCaption
        {
            get
            {
                return ResourceManager.GetString("AddGroupMenuCaption", resourceCulture);
            }
        }

        public static string AddingObjectsToScheme
        {
            get
            {
                return ResourceManager.GetString("AddingObjectsToScheme", resourceCulture);
            }
        }

        public static string AddingText
        {
            get
            {
                return ResourceManager.GetString("AddingText", resourceCulture);
            }
        }

        public static string AddInto
        {
            get
            {
                return ResourceManager.GetString("AddInto", resourceCulture);
            }
        }

        public static string AdditionalConnectionSettings
        {
            get
            {
                return ResourceManager.GetString("AdditionalConnectionSettings", resourceCulture);
            }
        }

        public static string AdditionalDataText
        {
            get
            {
                return ResourceManager.GetString("AdditionalDataText", resourceCulture);
            }
        }

        public static string AdditionalInformation
        {
            get
            {
                return ResourceManager.GetString("AdditionalInformation", resourceCulture);
            }
        }

        public static string AdditionalInformationText
        {
            get
            {
                return ResourceManager.GetString("AdditionalInformationText", resourceCulture);
            }
        }

        public static string AdditionallyText
        {
            get
            {
                return ResourceManager.GetString("AdditionallyText", resourceCulture);
            }
        }

        public static string AdditionalPropertiesText
        {
            get
            {
                return ResourceManager.GetString("AdditionalPropertiesText", resourceCulture);
            }
        }

        public static string AdditionalSettingsText
        {
            get
            {
                return ResourceManager.GetString("AdditionalSettingsText", resourceCulture);
            }
        }

        public static string AdditionalText
        {
            get
            {
                return ResourceManager.GetString("AdditionalText", resourceCulture);
            }
        }

        public static string AdditionalValueText
        {
            get
            {
                return ResourceManager.GetString("AdditionalValueText", resourceCulture);
            }
        }

        public static string AddLink
        {
            get
            {
                return ResourceManager.GetString("AddLink", resourceCulture);
            }
        }

        public static string AddLinkCaption
        {
            get
            {
                return ResourceManager.GetString("AddLinkCaption", resourceCulture);
            }
        }

        public static string AddLinkedObjectMenuHint
        {
            get
            {
                return ResourceManager.GetString("AddLinkedObjectMenuHint", resourceCulture);
            }
        }

        public static string AddLinkedObjectText
        {
            get
            {
                return ResourceManager.GetString("AddLinkedObjectText", resourceCulture);
            }
        }

        public static string AddLinkedReferenceCommandText
        {
            get
            {
                return ResourceManager.GetString("AddLinkedReferenceCommandText", resourceCulture);
            }
        }

        public static string AddLinkToFolderCaption
        {
            get
            {
                return ResourceManager.GetString("AddLinkToFolderCaption", resourceCulture);
            }
        }

        public static string AddMacroHandlerCommandCaption
        {
            get
            {
                return ResourceManager.GetString("AddMacroHandlerCommandCaption", resourceCulture);
            }
        }

        public static string AddMaterialsFromAssignmentMenuCaption
        {
            get
            {
                return ResourceManager.GetString("AddMaterialsFromAssignmentMenuCaption", resourceCulture);
            }
        }

        public static string AddMenuCaption
        {
            get
            {
                return ResourceManager.GetString("AddMenuCaption", resourceCulture);
            }
        }

        public static string AddNearCommandText
        {
            get
            {
                return ResourceManager.GetString("AddNearCommandText", resourceCulture);
            }
        }

        public static string AddNewFieldText
        {
            get
            {
                return ResourceManager.GetString("AddNewFieldText", resourceCulture);
            }
        }

        public static string AddNewProductsTermGroupMenuCaption
        {
            get
            {
                return ResourceManager.GetString("AddNewProductsTermGroupMenuCaption", resourceCulture);
            }
        }

        public static string AddNewSearchRuleMenuCaption
        {
            get
            {
                return ResourceManager.GetString("AddNewSearchRuleMenuCaption", resourceCulture);
            }
        }

        public static string AddNewSearchRuleMenuHint
        {
            get
            {
                return ResourceManager.GetString("AddNewSearchRuleMenuHint", resourceCulture);
            }
        }

        public static string AddNewTermMenuCaption
        {
            get
            {
                return ResourceManager.GetString("AddNewTermMenuCaption", resourceCulture);
            }
        }

        public static string AddNewTermMenuHint
        {
            get
            {
                return ResourceManager.GetString("AddNewTermMenuHint", resourceCulture);
            }
        }

        public static string AddObjectListCommandText
        {
            get
            {
                return ResourceManager.GetString("AddObjectListCommandText", resourceCulture);
            }
        }

        public static string AddObjectMenuCaption
        {
            get
            {
                return ResourceManager.GetString("AddObjectMenuCaption", resourceCulture);
            }
        }

        public static string AddObjectsAtLinkText
        {
            get
            {
                return ResourceManager.GetString("AddObjectsAtLinkText", resourceCulture);
            }
        }

        public static string AddOrRemoveButtons
        {
            get
            {
                return ResourceManager.GetString("AddOrRemoveButtons", resourceCulture);
            }
        }

        public static string AddPanelMenuCaption
        {
            get
            {
                return ResourceManager.GetString("AddPanelMenuCaption", resourceCulture);
            }
        }

        public static string AddParameter
        {
            get
            {
                return ResourceManager.GetString("AddParameter", resourceCulture);
            }
        }

        public static string AddParentLinkCaption
        {
            get
            {
                return ResourceManager.GetString("AddParentLinkCaption", resourceCulture);
            }
        }

        public static string AddRangeToCollectionText
        {
            get
            {
                return ResourceManager.GetString("AddRangeToCollectionText", resourceCulture);
            }
        }

        public static string AddReferenceCommandText
        {
            get
            {
                return ResourceManager.GetString("AddReferenceCommandText", resourceCulture);
            }
        }

        public static string AddReferenceLinkPrototypeManuCaption
        {
            get
            {
                return ResourceManager.GetString("AddReferenceLinkPrototypeManuCaption", resourceCulture);
            }
        }

        public static string AddReferencePathElement
        {
            get
            {
                return ResourceManager.GetString("AddReferencePathElement", resourceCulture);
            }
        }

        public static string AddRelationDataModel
        {
            get
            {
                return ResourceManager.GetString("AddRelationDataModel", resourceCulture);
            }
        }

        public static string AddReport
        {
            get
            {
                return ResourceManager.GetString("AddReport", resourceCulture);
            }
        }

        public static string Address
        {
            get
            {
                return ResourceManager.GetString("Address", resourceCulture);
            }
        }

        public static string AddressBarMenuCaption
        {
            get
            {
                return ResourceManager.GetString("AddressBarMenuCaption", resourceCulture);
            }
        }

        public static string AddressBarMenuHint
        {
            get
            {
                return ResourceManager.GetString("AddressBarMenuHint", resourceCulture);
            }
        }

        public static string AddressBookMenuCaption
        {
            get
            {
                return ResourceManager.GetString("AddressBookMenuCaption", resourceCulture);
            }
        }

        public static string AddressBookMenuHint
        {
            get
            {
                return ResourceManager.GetString("AddressBookMenuHint", resourceCulture);
            }
        }

        public static string AddressBookText
        {
            get
            {
                return ResourceManager.GetString("AddressBookText", resourceCulture);
            }
        }

        public static string Addresses
        {
            get
            {
                return ResourceManager.GetString("Addresses", resourceCulture);
            }
        }

        public static string AddressText
        {
            get
            {
                return ResourceManager.GetString("AddressText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Copy design context changes (caption of the check-in that copies design context changes).
        /// </summary>
        public static string CopyDesignContextChangesDialogCaption
        {
            get
            {
                return ResourceManager.GetString("CopyDesignContextChangesDialogCaption", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Copy (suffix of a restored duplicate's name).
        /// </summary>
        public static string CopyText
        {
            get
            {
                return ResourceManager.GetString("CopyText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to External user (name given to an imported external user).
        /// </summary>
        public static string ExternalUser
        {
            get
            {
                return ResourceManager.GetString("ExternalUser", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Object {0} was not found in {1} (object id, then the reference caption).
        /// </summary>
        public static string ObjectNotFoundFormat
        {
            get
            {
                return ResourceManager.GetString("ObjectNotFoundFormat", resourceCulture);
            }
        }
    }
}
