namespace SelroLia.DOCs.Resources.Strings {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и перезапустите ResGen
    // с параметром /str или перестройте VS-проект.
    public partial class Texts {

        public static string CancelOperationQuestion {
            get {
                return ResourceManager.GetString("CancelOperationQuestion", resourceCulture);
            }
        }

        public static string CancelTaskMenuCaption {
            get {
                return ResourceManager.GetString("CancelTaskMenuCaption", resourceCulture);
            }
        }

        public static string CancelTaskNotificationSubject {
            get {
                return ResourceManager.GetString("CancelTaskNotificationSubject", resourceCulture);
            }
        }

        public static string CancelTaskNotificationText {
            get {
                return ResourceManager.GetString("CancelTaskNotificationText", resourceCulture);
            }
        }

        public static string CancelText {
            get {
                return ResourceManager.GetString("CancelText", resourceCulture);
            }
        }

        public static string CancelVText {
            get {
                return ResourceManager.GetString("CancelVText", resourceCulture);
            }
        }

        public static string CanChangeClass {
            get {
                return ResourceManager.GetString("CanChangeClass", resourceCulture);
            }
        }

        public static string CanChangeClassText {
            get {
                return ResourceManager.GetString("CanChangeClassText", resourceCulture);
            }
        }

        public static string CanChangeInheritClassText {
            get {
                return ResourceManager.GetString("CanChangeInheritClassText", resourceCulture);
            }
        }

        public static string CanCheckInText {
            get {
                return ResourceManager.GetString("CanCheckInText", resourceCulture);
            }
        }

        public static string CanCheckOutParentDlgDescription {
            get {
                return ResourceManager.GetString("CanCheckOutParentDlgDescription", resourceCulture);
            }
        }

        public static string CanCheckOutText {
            get {
                return ResourceManager.GetString("CanCheckOutText", resourceCulture);
            }
        }

        public static string CanCreateInRootText {
            get {
                return ResourceManager.GetString("CanCreateInRootText", resourceCulture);
            }
        }

        public static string CanDeleteText {
            get {
                return ResourceManager.GetString("CanDeleteText", resourceCulture);
            }
        }

        public static string CandleStickText {
            get {
                return ResourceManager.GetString("CandleStickText", resourceCulture);
            }
        }

        public static string CanEditOnlyProperties {
            get {
                return ResourceManager.GetString("CanEditOnlyProperties", resourceCulture);
            }
        }

        public static string CanEditText {
            get {
                return ResourceManager.GetString("CanEditText", resourceCulture);
            }
        }

        public static string CanNotCastInputToSubpathInput {
            get {
                return ResourceManager.GetString("CanNotCastInputToSubpathInput", resourceCulture);
            }
        }

        public static string CanNotInsertObjectsFromAnotherConnection {
            get {
                return ResourceManager.GetString("CanNotInsertObjectsFromAnotherConnection", resourceCulture);
            }
        }

        public static string CanResizeSchemeItem {
            get {
                return ResourceManager.GetString("CanResizeSchemeItem", resourceCulture);
            }
        }

        public static string CanSetText {
            get {
                return ResourceManager.GetString("CanSetText", resourceCulture);
            }
        }

        public static string CantCastSourceGroup {
            get {
                return ResourceManager.GetString("CantCastSourceGroup", resourceCulture);
            }
        }

        public static string CantCopyObjectText {
            get {
                return ResourceManager.GetString("CantCopyObjectText", resourceCulture);
            }
        }

        public static string CantStartDebugConcatError {
            get {
                return ResourceManager.GetString("CantStartDebugConcatError", resourceCulture);
            }
        }

        public static string CantStartDebugIncorrectSourceType {
            get {
                return ResourceManager.GetString("CantStartDebugIncorrectSourceType", resourceCulture);
            }
        }

        public static string CantStartDebugNoPath {
            get {
                return ResourceManager.GetString("CantStartDebugNoPath", resourceCulture);
            }
        }

        public static string CantStartDebugNoSource {
            get {
                return ResourceManager.GetString("CantStartDebugNoSource", resourceCulture);
            }
        }

        public static string CantStartDebugUndefinedVars {
            get {
                return ResourceManager.GetString("CantStartDebugUndefinedVars", resourceCulture);
            }
        }

        public static string CanUndoCheckOutText {
            get {
                return ResourceManager.GetString("CanUndoCheckOutText", resourceCulture);
            }
        }

        public static string CanUnlockText {
            get {
                return ResourceManager.GetString("CanUnlockText", resourceCulture);
            }
        }

        public static string CapsuleModelTypeText {
            get {
                return ResourceManager.GetString("CapsuleModelTypeText", resourceCulture);
            }
        }

        public static string Caption {
            get {
                return ResourceManager.GetString("Caption", resourceCulture);
            }
        }

        public static string CaptionAligmentText {
            get {
                return ResourceManager.GetString("CaptionAligmentText", resourceCulture);
            }
        }

        public static string CaptionOfObjectStructureDefaultColumn {
            get {
                return ResourceManager.GetString("CaptionOfObjectStructureDefaultColumn", resourceCulture);
            }
        }

        public static string CaptionsText {
            get {
                return ResourceManager.GetString("CaptionsText", resourceCulture);
            }
        }

        public static string CaptionText {
            get {
                return ResourceManager.GetString("CaptionText", resourceCulture);
            }
        }

        public static string CardsMenuCaption {
            get {
                return ResourceManager.GetString("CardsMenuCaption", resourceCulture);
            }
        }

        public static string CascadeUpdate {
            get {
                return ResourceManager.GetString("CascadeUpdate", resourceCulture);
            }
        }

        public static string CaseInsensitiveText {
            get {
                return ResourceManager.GetString("CaseInsensitiveText", resourceCulture);
            }
        }

        public static string CaseSensitive {
            get {
                return ResourceManager.GetString("CaseSensitive", resourceCulture);
            }
        }

        public static string CastTo {
            get {
                return ResourceManager.GetString("CastTo", resourceCulture);
            }
        }

        public static string Catalog {
            get {
                return ResourceManager.GetString("Catalog", resourceCulture);
            }
        }

        public static string CatalogFolder {
            get {
                return ResourceManager.GetString("CatalogFolder", resourceCulture);
            }
        }

        public static string CatalogFolderDialogNewTitle {
            get {
                return ResourceManager.GetString("CatalogFolderDialogNewTitle", resourceCulture);
            }
        }

        public static string CatalogFolderDialogPropertiesTitle {
            get {
                return ResourceManager.GetString("CatalogFolderDialogPropertiesTitle", resourceCulture);
            }
        }

        public static string CatalogFolderNotFoundFormat {
            get {
                return ResourceManager.GetString("CatalogFolderNotFoundFormat", resourceCulture);
            }
        }

        public static string CatalogFolderParent {
            get {
                return ResourceManager.GetString("CatalogFolderParent", resourceCulture);
            }
        }

        public static string CatalogFolderPropertyText {
            get {
                return ResourceManager.GetString("CatalogFolderPropertyText", resourceCulture);
            }
        }

        public static string CatalogFolders {
            get {
                return ResourceManager.GetString("CatalogFolders", resourceCulture);
            }
        }

        public static string CatalogFoldersCount {
            get {
                return ResourceManager.GetString("CatalogFoldersCount", resourceCulture);
            }
        }

        public static string CatalogFolderShowObjects {
            get {
                return ResourceManager.GetString("CatalogFolderShowObjects", resourceCulture);
            }
        }

        public static string CatalogFolderSubfolders {
            get {
                return ResourceManager.GetString("CatalogFolderSubfolders", resourceCulture);
            }
        }

        public static string CatalogManagerText {
            get {
                return ResourceManager.GetString("CatalogManagerText", resourceCulture);
            }
        }

        public static string CatalogsCategoryNameText {
            get {
                return ResourceManager.GetString("CatalogsCategoryNameText", resourceCulture);
            }
        }

        public static string CategoriesCollectionCommandMenuCaption {
            get {
                return ResourceManager.GetString("CategoriesCollectionCommandMenuCaption", resourceCulture);
            }
        }

        public static string CategoriesFilterText {
            get {
                return ResourceManager.GetString("CategoriesFilterText", resourceCulture);
            }
        }

        public static string CategoriesMenuCaption {
            get {
                return ResourceManager.GetString("CategoriesMenuCaption", resourceCulture);
            }
        }

        public static string CategoriesMenuHint {
            get {
                return ResourceManager.GetString("CategoriesMenuHint", resourceCulture);
            }
        }

        public static string CategoriesSelectionText {
            get {
                return ResourceManager.GetString("CategoriesSelectionText", resourceCulture);
            }
        }

        public static string CategoriesSettingsCommandMenuCaption {
            get {
                return ResourceManager.GetString("CategoriesSettingsCommandMenuCaption", resourceCulture);
            }
        }

        public static string CategoryActionResultAttribute {
            get {
                return ResourceManager.GetString("CategoryActionResultAttribute", resourceCulture);
            }
        }

        public static string CategoryCalendarSettings {
            get {
                return ResourceManager.GetString("CategoryCalendarSettings", resourceCulture);
            }
        }

        public static string CategoryControlAttribute {
            get {
                return ResourceManager.GetString("CategoryControlAttribute", resourceCulture);
            }
        }

        public static string CategoryDataAttribute {
            get {
                return ResourceManager.GetString("CategoryDataAttribute", resourceCulture);
            }
        }

        public static string CategoryDisplaySettings {
            get {
                return ResourceManager.GetString("CategoryDisplaySettings", resourceCulture);
            }
        }

        public static string CategoryFormatAttribute {
            get {
                return ResourceManager.GetString("CategoryFormatAttribute", resourceCulture);
            }
        }

        public static string CategoryGroupsAttribute {
            get {
                return ResourceManager.GetString("CategoryGroupsAttribute", resourceCulture);
            }
        }

        public static string CategoryManagementText {
            get {
                return ResourceManager.GetString("CategoryManagementText", resourceCulture);
            }
        }

        public static string CategoryMatchingSettings {
            get {
                return ResourceManager.GetString("CategoryMatchingSettings", resourceCulture);
            }
        }

        public static string CategoryMiscellaneousAttribute {
            get {
                return ResourceManager.GetString("CategoryMiscellaneousAttribute", resourceCulture);
            }
        }

        public static string CategoryObjectSearchAttribute {
            get {
                return ResourceManager.GetString("CategoryObjectSearchAttribute", resourceCulture);
            }
        }

        public static string CategoryObjectText {
            get {
                return ResourceManager.GetString("CategoryObjectText", resourceCulture);
            }
        }

        public static string CategoryProductionPlanning {
            get {
                return ResourceManager.GetString("CategoryProductionPlanning", resourceCulture);
            }
        }

        public static string CategoryProjectManagement {
            get {
                return ResourceManager.GetString("CategoryProjectManagement", resourceCulture);
            }
        }

        public static string CategoryProperties {
            get {
                return ResourceManager.GetString("CategoryProperties", resourceCulture);
            }
        }

        public static string CategorySettingProperties {
            get {
                return ResourceManager.GetString("CategorySettingProperties", resourceCulture);
            }
        }

        public static string CategorySourceObjectsAttribute {
            get {
                return ResourceManager.GetString("CategorySourceObjectsAttribute", resourceCulture);
            }
        }

        public static string CategoryStructureSettingsAttribute {
            get {
                return ResourceManager.GetString("CategoryStructureSettingsAttribute", resourceCulture);
            }
        }

        public static string CategoryStyleAttribute {
            get {
                return ResourceManager.GetString("CategoryStyleAttribute", resourceCulture);
            }
        }

        public static string CategoryTabsAttribute {
            get {
                return ResourceManager.GetString("CategoryTabsAttribute", resourceCulture);
            }
        }

        public static string CategoryText {
            get {
                return ResourceManager.GetString("CategoryText", resourceCulture);
            }
        }

        public static string CategoryTextAlignmentAttribute {
            get {
                return ResourceManager.GetString("CategoryTextAlignmentAttribute", resourceCulture);
            }
        }

        public static string CategoryTextAttribute {
            get {
                return ResourceManager.GetString("CategoryTextAttribute", resourceCulture);
            }
        }

        public static string CategorySelroliaAttribute {
            get {
                return ResourceManager.GetString("CategorySelroliaAttribute", resourceCulture);
            }
        }

        public static string CategoryToolTipAttribute {
            get {
                return ResourceManager.GetString("CategoryToolTipAttribute", resourceCulture);
            }
        }

        public static string CategoryVariableAttribute {
            get {
                return ResourceManager.GetString("CategoryVariableAttribute", resourceCulture);
            }
        }

        public static string CeilingOperatorUniTooltip {
            get {
                return ResourceManager.GetString("CeilingOperatorUniTooltip", resourceCulture);
            }
        }

        public static string CeilingText {
            get {
                return ResourceManager.GetString("CeilingText", resourceCulture);
            }
        }

        public static string CenterAlignment {
            get {
                return ResourceManager.GetString("CenterAlignment", resourceCulture);
            }
        }

        public static string CenterBottomPosition {
            get {
                return ResourceManager.GetString("CenterBottomPosition", resourceCulture);
            }
        }

        public static string CenterTopPosition {
            get {
                return ResourceManager.GetString("CenterTopPosition", resourceCulture);
            }
        }

        public static string CertFileFormat {
            get {
                return ResourceManager.GetString("CertFileFormat", resourceCulture);
            }
        }

        public static string Certificate {
            get {
                return ResourceManager.GetString("Certificate", resourceCulture);
            }
        }

        public static string CertificateGuid {
            get {
                return ResourceManager.GetString("CertificateGuid", resourceCulture);
            }
        }

        public static string CertificateIsNotAvailable {
            get {
                return ResourceManager.GetString("CertificateIsNotAvailable", resourceCulture);
            }
        }

        public static string CertificateNotFoundFormat {
            get {
                return ResourceManager.GetString("CertificateNotFoundFormat", resourceCulture);
            }
        }

        public static string CertificatePassword {
            get {
                return ResourceManager.GetString("CertificatePassword", resourceCulture);
            }
        }

        public static string CertificatePath {
            get {
                return ResourceManager.GetString("CertificatePath", resourceCulture);
            }
        }

        public static string ChagesListFilter {
            get {
                return ResourceManager.GetString("ChagesListFilter", resourceCulture);
            }
        }

        public static string ChagneTextCaption {
            get {
                return ResourceManager.GetString("ChagneTextCaption", resourceCulture);
            }
        }

        public static string ChameleonPaletteText {
            get {
                return ResourceManager.GetString("ChameleonPaletteText", resourceCulture);
            }
        }

        public static string ChancelleryLicense {
            get {
                return ResourceManager.GetString("ChancelleryLicense", resourceCulture);
            }
        }

        public static string ChangeAccessCaption {
            get {
                return ResourceManager.GetString("ChangeAccessCaption", resourceCulture);
            }
        }

        public static string ChangeAccessDenied {
            get {
                return ResourceManager.GetString("ChangeAccessDenied", resourceCulture);
            }
        }

        public static string ChangeAccessText {
            get {
                return ResourceManager.GetString("ChangeAccessText", resourceCulture);
            }
        }

        public static string ChangeClassGuidAction {
            get {
                return ResourceManager.GetString("ChangeClassGuidAction", resourceCulture);
            }
        }

        public static string ChangeClassIfErrorDlgDescription {
            get {
                return ResourceManager.GetString("ChangeClassIfErrorDlgDescription", resourceCulture);
            }
        }

        public static string ChangeClassText {
            get {
                return ResourceManager.GetString("ChangeClassText", resourceCulture);
            }
        }

        public static string ChangeControlItemText {
            get {
                return ResourceManager.GetString("ChangeControlItemText", resourceCulture);
            }
        }

        public static string ChangeControllerCommandCaption {
            get {
                return ResourceManager.GetString("ChangeControllerCommandCaption", resourceCulture);
            }
        }

        public static string ChangeControllerNotificationBody {
            get {
                return ResourceManager.GetString("ChangeControllerNotificationBody", resourceCulture);
            }
        }

        public static string ChangeControllerNotificationSubject {
            get {
                return ResourceManager.GetString("ChangeControllerNotificationSubject", resourceCulture);
            }
        }

        public static string ChangeControllerQuestion {
            get {
                return ResourceManager.GetString("ChangeControllerQuestion", resourceCulture);
            }
        }

        public static string ChangedApplicabilityText {
            get {
                return ResourceManager.GetString("ChangedApplicabilityText", resourceCulture);
            }
        }

        public static string ChangedAssignmentExecutorText {
            get {
                return ResourceManager.GetString("ChangedAssignmentExecutorText", resourceCulture);
            }
        }

        public static string ChangedAssignmentNullExecutorText {
            get {
                return ResourceManager.GetString("ChangedAssignmentNullExecutorText", resourceCulture);
            }
        }

        public static string ChangedAssignmentStateText {
            get {
                return ResourceManager.GetString("ChangedAssignmentStateText", resourceCulture);
            }
        }

        public static string ChangeDateText {
            get {
                return ResourceManager.GetString("ChangeDateText", resourceCulture);
            }
        }

        public static string ChangedConditionText {
            get {
                return ResourceManager.GetString("ChangedConditionText", resourceCulture);
            }
        }

        public static string ChangeDesktopObjectOperatorTexts {
            get {
                return ResourceManager.GetString("ChangeDesktopObjectOperatorTexts", resourceCulture);
            }
        }

        public static string ChangeDesktopObjectOperatorTooltipTexts {
            get {
                return ResourceManager.GetString("ChangeDesktopObjectOperatorTooltipTexts", resourceCulture);
            }
        }

        public static string ChangedEventTypeText {
            get {
                return ResourceManager.GetString("ChangedEventTypeText", resourceCulture);
            }
        }

        public static string ChangedLinkText {
            get {
                return ResourceManager.GetString("ChangedLinkText", resourceCulture);
            }
        }

        public static string ChangedObjectsCount {
            get {
                return ResourceManager.GetString("ChangedObjectsCount", resourceCulture);
            }
        }

        public static string ChangedOriginalApplicabilityText {
            get {
                return ResourceManager.GetString("ChangedOriginalApplicabilityText", resourceCulture);
            }
        }

        public static string ChangedOriginalText {
            get {
                return ResourceManager.GetString("ChangedOriginalText", resourceCulture);
            }
        }

        public static string ChangedParameterText {
            get {
                return ResourceManager.GetString("ChangedParameterText", resourceCulture);
            }
        }

        public static string ChangeEnMacrolanguageCaption {
            get {
                return ResourceManager.GetString("ChangeEnMacrolanguageCaption", resourceCulture);
            }
        }

        public static string ChangeEquation {
            get {
                return ResourceManager.GetString("ChangeEquation", resourceCulture);
            }
        }

        public static string ChangeFileStorageCommandMenuCaption {
            get {
                return ResourceManager.GetString("ChangeFileStorageCommandMenuCaption", resourceCulture);
            }
        }

        public static string ChangeFormula {
            get {
                return ResourceManager.GetString("ChangeFormula", resourceCulture);
            }
        }

        public static string ChangeHierarchyLinkCommandMenuCaption {
            get {
                return ResourceManager.GetString("ChangeHierarchyLinkCommandMenuCaption", resourceCulture);
            }
        }

        public static string ChangeInputDialogText {
            get {
                return ResourceManager.GetString("ChangeInputDialogText", resourceCulture);
            }
        }

        public static string ChangeLinkEventName {
            get {
                return ResourceManager.GetString("ChangeLinkEventName", resourceCulture);
            }
        }

        public static string ChangeLinkText {
            get {
                return ResourceManager.GetString("ChangeLinkText", resourceCulture);
            }
        }

        public static string ChangelistNumberCaption {
            get {
                return ResourceManager.GetString("ChangelistNumberCaption", resourceCulture);
            }
        }

        public static string ChangeListText {
            get {
                return ResourceManager.GetString("ChangeListText", resourceCulture);
            }
        }

        public static string ChangeMasterServer {
            get {
                return ResourceManager.GetString("ChangeMasterServer", resourceCulture);
            }
        }

        public static string ChangeMasterServerDescription {
            get {
                return ResourceManager.GetString("ChangeMasterServerDescription", resourceCulture);
            }
        }

        public static string ChangeNumber {
            get {
                return ResourceManager.GetString("ChangeNumber", resourceCulture);
            }
        }

        public static string ChangeObjectAccessText {
            get {
                return ResourceManager.GetString("ChangeObjectAccessText", resourceCulture);
            }
        }

        public static string ChangeObjectClassCommandMenuCaption {
            get {
                return ResourceManager.GetString("ChangeObjectClassCommandMenuCaption", resourceCulture);
            }
        }

        public static string ChangeObjectClassErrorFormat {
            get {
                return ResourceManager.GetString("ChangeObjectClassErrorFormat", resourceCulture);
            }
        }

        public static string ChangeObjectInstanceCommandCaption {
            get {
                return ResourceManager.GetString("ChangeObjectInstanceCommandCaption", resourceCulture);
            }
        }

        public static string ChangeObjectStageCaption {
            get {
                return ResourceManager.GetString("ChangeObjectStageCaption", resourceCulture);
            }
        }

        public static string ChangeObjectStageText {
            get {
                return ResourceManager.GetString("ChangeObjectStageText", resourceCulture);
            }
        }

        public static string ChangeOwner {
            get {
                return ResourceManager.GetString("ChangeOwner", resourceCulture);
            }
        }

        public static string ChangeParameterValueCaption {
            get {
                return ResourceManager.GetString("ChangeParameterValueCaption", resourceCulture);
            }
        }

        public static string ChangeParent {
            get {
                return ResourceManager.GetString("ChangeParent", resourceCulture);
            }
        }

        public static string ChangePassword {
            get {
                return ResourceManager.GetString("ChangePassword", resourceCulture);
            }
        }

        public static string ChangePasswordMenuCaption {
            get {
                return ResourceManager.GetString("ChangePasswordMenuCaption", resourceCulture);
            }
        }

        public static string ChangePasswordOnLogin {
            get {
                return ResourceManager.GetString("ChangePasswordOnLogin", resourceCulture);
            }
        }

        public static string ChangePictureText {
            get {
                return ResourceManager.GetString("ChangePictureText", resourceCulture);
            }
        }

        public static string ChangeReferenceAccessDenied {
            get {
                return ResourceManager.GetString("ChangeReferenceAccessDenied", resourceCulture);
            }
        }

        public static string ChangeReferenceDenied {
            get {
                return ResourceManager.GetString("ChangeReferenceDenied", resourceCulture);
            }
        }

        public static string ChangeReferenceExtendedParametersDenied {
            get {
                return ResourceManager.GetString("ChangeReferenceExtendedParametersDenied", resourceCulture);
            }
        }

        public static string ChangeReferenceObjectAccessDenied {
            get {
                return ResourceManager.GetString("ChangeReferenceObjectAccessDenied", resourceCulture);
            }
        }

        public static string ChangeReferenceObjectBehalfOfDenied {
            get {
                return ResourceManager.GetString("ChangeReferenceObjectBehalfOfDenied", resourceCulture);
            }
        }

        public static string ChangeReferenceObjectDenied {
            get {
                return ResourceManager.GetString("ChangeReferenceObjectDenied", resourceCulture);
            }
        }

        public static string ChangeReferenceObjectOwnerCommandCaption {
            get {
                return ResourceManager.GetString("ChangeReferenceObjectOwnerCommandCaption", resourceCulture);
            }
        }

        public static string ChangeReferenceObjectSignatureDenied {
            get {
                return ResourceManager.GetString("ChangeReferenceObjectSignatureDenied", resourceCulture);
            }
        }

        public static string ChangeRuMacrolanguageCaption {
            get {
                return ResourceManager.GetString("ChangeRuMacrolanguageCaption", resourceCulture);
            }
        }

        public static string ChangesCounterText {
            get {
                return ResourceManager.GetString("ChangesCounterText", resourceCulture);
            }
        }

        public static string ChangeSelectionModeMenuDescription {
            get {
                return ResourceManager.GetString("ChangeSelectionModeMenuDescription", resourceCulture);
            }
        }

        public static string ChangeStageMenuCaption {
            get {
                return ResourceManager.GetString("ChangeStageMenuCaption", resourceCulture);
            }
        }

        public static string ChangeStageMenuHint {
            get {
                return ResourceManager.GetString("ChangeStageMenuHint", resourceCulture);
            }
        }

        public static string ChangeStageTransitionModeToAutomatic {
            get {
                return ResourceManager.GetString("ChangeStageTransitionModeToAutomatic", resourceCulture);
            }
        }

        public static string ChangeStageTransitionModeToManual {
            get {
                return ResourceManager.GetString("ChangeStageTransitionModeToManual", resourceCulture);
            }
        }

        public static string ChangeStatusCommand {
            get {
                return ResourceManager.GetString("ChangeStatusCommand", resourceCulture);
            }
        }

        public static string ChangeText {
            get {
                return ResourceManager.GetString("ChangeText", resourceCulture);
            }
        }

        public static string ChangeType {
            get {
                return ResourceManager.GetString("ChangeType", resourceCulture);
            }
        }

        public static string ChangeTypeArgumentText {
            get {
                return ResourceManager.GetString("ChangeTypeArgumentText", resourceCulture);
            }
        }

        public static string ChangeTypeIcon {
            get {
                return ResourceManager.GetString("ChangeTypeIcon", resourceCulture);
            }
        }

        public static string ChangeUserPasswordMenuCaption {
            get {
                return ResourceManager.GetString("ChangeUserPasswordMenuCaption", resourceCulture);
            }
        }

        public static string ChangeUserPasswordMenuHint {
            get {
                return ResourceManager.GetString("ChangeUserPasswordMenuHint", resourceCulture);
            }
        }

        public static string ChangeUserTypeMenuCaption {
            get {
                return ResourceManager.GetString("ChangeUserTypeMenuCaption", resourceCulture);
            }
        }

        public static string ChangeUserTypeMenuHint {
            get {
                return ResourceManager.GetString("ChangeUserTypeMenuHint", resourceCulture);
            }
        }

        public static string ChangingLink {
            get {
                return ResourceManager.GetString("ChangingLink", resourceCulture);
            }
        }

        public static string ChangingObject {
            get {
                return ResourceManager.GetString("ChangingObject", resourceCulture);
            }
        }

        public static string ChangingObjectsText {
            get {
                return ResourceManager.GetString("ChangingObjectsText", resourceCulture);
            }
        }

        public static string ChangingObjectText {
            get {
                return ResourceManager.GetString("ChangingObjectText", resourceCulture);
            }
        }

        public static string ChangingText {
            get {
                return ResourceManager.GetString("ChangingText", resourceCulture);
            }
        }

        public static string ChangingToNewFile {
            get {
                return ResourceManager.GetString("ChangingToNewFile", resourceCulture);
            }
        }

        public static string ChannelIsClosed {
            get {
                return ResourceManager.GetString("ChannelIsClosed", resourceCulture);
            }
        }

        public static string ChapterNSIClassifier {
            get {
                return ResourceManager.GetString("ChapterNSIClassifier", resourceCulture);
            }
        }

        public static string CharacteristicsGroupsSetting {
            get {
                return ResourceManager.GetString("CharacteristicsGroupsSetting", resourceCulture);
            }
        }

        public static string CharacteristicsInModesSetting {
            get {
                return ResourceManager.GetString("CharacteristicsInModesSetting", resourceCulture);
            }
        }

        public static string CharacteristicsModesSetting {
            get {
                return ResourceManager.GetString("CharacteristicsModesSetting", resourceCulture);
            }
        }

        public static string CharacteristicsTypes {
            get {
                return ResourceManager.GetString("CharacteristicsTypes", resourceCulture);
            }
        }

        public static string CharactersCountShort {
            get {
                return ResourceManager.GetString("CharactersCountShort", resourceCulture);
            }
        }

        public static string CharParameterTypeText {
            get {
                return ResourceManager.GetString("CharParameterTypeText", resourceCulture);
            }
        }

        public static string ChartAggregationTimeStep {
            get {
                return ResourceManager.GetString("ChartAggregationTimeStep", resourceCulture);
            }
        }

        public static string ChartElementsMenuCaption {
            get {
                return ResourceManager.GetString("ChartElementsMenuCaption", resourceCulture);
            }
        }

        public static string ChartFigure_ArrowDown {
            get {
                return ResourceManager.GetString("ChartFigure_ArrowDown", resourceCulture);
            }
        }

        public static string ChartFigure_ArrowLeft {
            get {
                return ResourceManager.GetString("ChartFigure_ArrowLeft", resourceCulture);
            }
        }

        public static string ChartFigure_ArrowRight {
            get {
                return ResourceManager.GetString("ChartFigure_ArrowRight", resourceCulture);
            }
        }

        public static string ChartFigure_ArrowUp {
            get {
                return ResourceManager.GetString("ChartFigure_ArrowUp", resourceCulture);
            }
        }

        public static string ChartFigure_Circle {
            get {
                return ResourceManager.GetString("ChartFigure_Circle", resourceCulture);
            }
        }

        public static string ChartFigure_Clock {
            get {
                return ResourceManager.GetString("ChartFigure_Clock", resourceCulture);
            }
        }

        public static string ChartFigure_Cross {
            get {
                return ResourceManager.GetString("ChartFigure_Cross", resourceCulture);
            }
        }

        public static string ChartFigure_Diamon {
            get {
                return ResourceManager.GetString("ChartFigure_Diamon", resourceCulture);
            }
        }

        public static string ChartFigure_Flag {
            get {
                return ResourceManager.GetString("ChartFigure_Flag", resourceCulture);
            }
        }

        public static string ChartFigure_Null {
            get {
                return ResourceManager.GetString("ChartFigure_Null", resourceCulture);
            }
        }

        public static string ChartFigure_Plus {
            get {
                return ResourceManager.GetString("ChartFigure_Plus", resourceCulture);
            }
        }

        public static string ChartFigure_Square {
            get {
                return ResourceManager.GetString("ChartFigure_Square", resourceCulture);
            }
        }

        public static string ChartFigure_Star {
            get {
                return ResourceManager.GetString("ChartFigure_Star", resourceCulture);
            }
        }

        public static string ChartFigure_TriangleDown {
            get {
                return ResourceManager.GetString("ChartFigure_TriangleDown", resourceCulture);
            }
        }

        public static string ChartFigure_TriangleLeft {
            get {
                return ResourceManager.GetString("ChartFigure_TriangleLeft", resourceCulture);
            }
        }

        public static string ChartFigure_TriangleRight {
            get {
                return ResourceManager.GetString("ChartFigure_TriangleRight", resourceCulture);
            }
        }

        public static string ChartFigure_TriangleUp {
            get {
                return ResourceManager.GetString("ChartFigure_TriangleUp", resourceCulture);
            }
        }

        public static string CheckAccess {
            get {
                return ResourceManager.GetString("CheckAccess", resourceCulture);
            }
        }

        public static string CheckAccountComponentLocked {
            get {
                return ResourceManager.GetString("CheckAccountComponentLocked", resourceCulture);
            }
        }

        public static string CheckAccountConnectionFailed {
            get {
                return ResourceManager.GetString("CheckAccountConnectionFailed", resourceCulture);
            }
        }

        public static string CheckAccountDialogCaption {
            get {
                return ResourceManager.GetString("CheckAccountDialogCaption", resourceCulture);
            }
        }

        public static string CheckAccountLoginFailed {
            get {
                return ResourceManager.GetString("CheckAccountLoginFailed", resourceCulture);
            }
        }

        public static string CheckAccountSettings {
            get {
                return ResourceManager.GetString("CheckAccountSettings", resourceCulture);
            }
        }

        public static string CheckAccountSettingsLabel {
            get {
                return ResourceManager.GetString("CheckAccountSettingsLabel", resourceCulture);
            }
        }

        public static string CheckAccountSuccessfulResult {
            get {
                return ResourceManager.GetString("CheckAccountSuccessfulResult", resourceCulture);
            }
        }

        public static string CheckAll {
            get {
                return ResourceManager.GetString("CheckAll", resourceCulture);
            }
        }

        public static string CheckAllChildren {
            get {
                return ResourceManager.GetString("CheckAllChildren", resourceCulture);
            }
        }
    }
}
