namespace SelroLia.DOCs.Resources.Strings {
    using System;
    
    
    public partial class Texts {
        
        public static string UndoChangesSelectedObjectDlgDescription {
            get {
                return ResourceManager.GetString("UndoChangesSelectedObjectDlgDescription", resourceCulture);
            }
        }
        
        public static string UndoChangeText {
            get {
                return ResourceManager.GetString("UndoChangeText", resourceCulture);
            }
        }
        
        public static string UndoCheckOutMenuCaption {
            get {
                return ResourceManager.GetString("UndoCheckOutMenuCaption", resourceCulture);
            }
        }
        
        public static string UndoCheckOutText {
            get {
                return ResourceManager.GetString("UndoCheckOutText", resourceCulture);
            }
        }
        
        public static string UndoChekOutExistAnyUsersObjectsDlgDescription {
            get {
                return ResourceManager.GetString("UndoChekOutExistAnyUsersObjectsDlgDescription", resourceCulture);
            }
        }
        
        public static string UndoingObjectsFormat {
            get {
                return ResourceManager.GetString("UndoingObjectsFormat", resourceCulture);
            }
        }
        
        public static string UndoingObjectsPacketFormat {
            get {
                return ResourceManager.GetString("UndoingObjectsPacketFormat", resourceCulture);
            }
        }
        
        public static string UndoSelectFromChildrenText {
            get {
                return ResourceManager.GetString("UndoSelectFromChildrenText", resourceCulture);
            }
        }
        
        public static string UnGroupColumn {
            get {
                return ResourceManager.GetString("UnGroupColumn", resourceCulture);
            }
        }
        
        public static string UngroupItemText {
            get {
                return ResourceManager.GetString("UngroupItemText", resourceCulture);
            }
        }
        
        public static string UngroupLinks {
            get {
                return ResourceManager.GetString("UngroupLinks", resourceCulture);
            }
        }
        
        public static string UngroupOperatorUniTooltip {
            get {
                return ResourceManager.GetString("UngroupOperatorUniTooltip", resourceCulture);
            }
        }
        
        public static string UngroupTermsMenuCaption {
            get {
                return ResourceManager.GetString("UngroupTermsMenuCaption", resourceCulture);
            }
        }
        
        public static string UngroupTermsMenuHint {
            get {
                return ResourceManager.GetString("UngroupTermsMenuHint", resourceCulture);
            }
        }
        
        public static string UnionIntervalsOperatorUniTooltip {
            get {
                return ResourceManager.GetString("UnionIntervalsOperatorUniTooltip", resourceCulture);
            }
        }
        
        public static string UnionIntervalsText {
            get {
                return ResourceManager.GetString("UnionIntervalsText", resourceCulture);
            }
        }
        
        public static string UniqNameText {
            get {
                return ResourceManager.GetString("UniqNameText", resourceCulture);
            }
        }
        
        public static string UniqueIdentifierParameterTypeText {
            get {
                return ResourceManager.GetString("UniqueIdentifierParameterTypeText", resourceCulture);
            }
        }
        
        public static string UniqueIndexes {
            get {
                return ResourceManager.GetString("UniqueIndexes", resourceCulture);
            }
        }
        
        public static string UniqueIndexId {
            get {
                return ResourceManager.GetString("UniqueIndexId", resourceCulture);
            }
        }
        
        public static string UniqueParametersText {
            get {
                return ResourceManager.GetString("UniqueParametersText", resourceCulture);
            }
        }
        
        public static string UnitConvertToOperatorUnipathTooltipText {
            get {
                return ResourceManager.GetString("UnitConvertToOperatorUnipathTooltipText", resourceCulture);
            }
        }
        
        public static string UnitGuid {
            get {
                return ResourceManager.GetString("UnitGuid", resourceCulture);
            }
        }
        
        public static string UnitId {
            get {
                return ResourceManager.GetString("UnitId", resourceCulture);
            }
        }
        
        public static string UnitRoundText {
            get {
                return ResourceManager.GetString("UnitRoundText", resourceCulture);
            }
        }
        
        public static string UnitText {
            get {
                return ResourceManager.GetString("UnitText", resourceCulture);
            }
        }
        
        public static string UnitTypeText {
            get {
                return ResourceManager.GetString("UnitTypeText", resourceCulture);
            }
        }
        
        public static string UnitValueSource {
            get {
                return ResourceManager.GetString("UnitValueSource", resourceCulture);
            }
        }
        
        public static string UniversalPath {
            get {
                return ResourceManager.GetString("UniversalPath", resourceCulture);
            }
        }
        
        public static string UniversalPathEditDescription {
            get {
                return ResourceManager.GetString("UniversalPathEditDescription", resourceCulture);
            }
        }
        
        public static string UniversalPathExtensionsText {
            get {
                return ResourceManager.GetString("UniversalPathExtensionsText", resourceCulture);
            }
        }
        
        public static string UniversalPathOperatorOperands {
            get {
                return ResourceManager.GetString("UniversalPathOperatorOperands", resourceCulture);
            }
        }
        
        public static string Unknown {
            get {
                return ResourceManager.GetString("Unknown", resourceCulture);
            }
        }
        
        public static string UnknownCheckInMode {
            get {
                return ResourceManager.GetString("UnknownCheckInMode", resourceCulture);
            }
        }
        
        public static string UnknownEventHandler {
            get {
                return ResourceManager.GetString("UnknownEventHandler", resourceCulture);
            }
        }
        
        public static string UnknownFilterMode {
            get {
                return ResourceManager.GetString("UnknownFilterMode", resourceCulture);
            }
        }
        
        public static string UnknownReferenceText {
            get {
                return ResourceManager.GetString("UnknownReferenceText", resourceCulture);
            }
        }
        
        public static string UnknownStage {
            get {
                return ResourceManager.GetString("UnknownStage", resourceCulture);
            }
        }
        
        public static string UnknownSystemModeText {
            get {
                return ResourceManager.GetString("UnknownSystemModeText", resourceCulture);
            }
        }
        
        public static string UnloadInBinaryFormat {
            get {
                return ResourceManager.GetString("UnloadInBinaryFormat", resourceCulture);
            }
        }
        
        public static string UnlockingText {
            get {
                return ResourceManager.GetString("UnlockingText", resourceCulture);
            }
        }
        
        public static string UnLockMenuCaption {
            get {
                return ResourceManager.GetString("UnLockMenuCaption", resourceCulture);
            }
        }
        
        public static string UnlockObjectDlgDescription {
            get {
                return ResourceManager.GetString("UnlockObjectDlgDescription", resourceCulture);
            }
        }
        
        public static string UnlokingObjectsFormat {
            get {
                return ResourceManager.GetString("UnlokingObjectsFormat", resourceCulture);
            }
        }
        
        public static string UnlokingObjectsPacketFormat {
            get {
                return ResourceManager.GetString("UnlokingObjectsPacketFormat", resourceCulture);
            }
        }
        
        public static string UnreadMailItems {
            get {
                return ResourceManager.GetString("UnreadMailItems", resourceCulture);
            }
        }
        
        public static string UnreadMessagesCountText {
            get {
                return ResourceManager.GetString("UnreadMessagesCountText", resourceCulture);
            }
        }
        
        public static string UnreadNotificationsCountText {
            get {
                return ResourceManager.GetString("UnreadNotificationsCountText", resourceCulture);
            }
        }
        
        public static string UnreadTasksCountText {
            get {
                return ResourceManager.GetString("UnreadTasksCountText", resourceCulture);
            }
        }
        
        public static string UnselectCaption {
            get {
                return ResourceManager.GetString("UnselectCaption", resourceCulture);
            }
        }
        
        public static string UnsubscribeAssignmentMenuCaption {
            get {
                return ResourceManager.GetString("UnsubscribeAssignmentMenuCaption", resourceCulture);
            }
        }
        
        public static string UnsubscribeReferenceObjectCommandCaption {
            get {
                return ResourceManager.GetString("UnsubscribeReferenceObjectCommandCaption", resourceCulture);
            }
        }
        
        public static string UpdateActiveDirectoryGroupCaption {
            get {
                return ResourceManager.GetString("UpdateActiveDirectoryGroupCaption", resourceCulture);
            }
        }
        
        public static string UpdateActiveDirectoryGroupHint {
            get {
                return ResourceManager.GetString("UpdateActiveDirectoryGroupHint", resourceCulture);
            }
        }
        
        public static string UpdateBOMCommandCaption {
            get {
                return ResourceManager.GetString("UpdateBOMCommandCaption", resourceCulture);
            }
        }
        
        public static string UpdateBOMCommandDescription {
            get {
                return ResourceManager.GetString("UpdateBOMCommandDescription", resourceCulture);
            }
        }
        
        public static string UpdateDbError {
            get {
                return ResourceManager.GetString("UpdateDbError", resourceCulture);
            }
        }
        
        public static string UpdateDbSuccess {
            get {
                return ResourceManager.GetString("UpdateDbSuccess", resourceCulture);
            }
        }
        
        public static string UpdatedStatus {
            get {
                return ResourceManager.GetString("UpdatedStatus", resourceCulture);
            }
        }
        
        public static string UpdateEventType {
            get {
                return ResourceManager.GetString("UpdateEventType", resourceCulture);
            }
        }
        
        public static string UpdateFileFormat {
            get {
                return ResourceManager.GetString("UpdateFileFormat", resourceCulture);
            }
        }
        
        public static string UpdateFinishText {
            get {
                return ResourceManager.GetString("UpdateFinishText", resourceCulture);
            }
        }
        
        public static string UpdateFoldersMenuCaption {
            get {
                return ResourceManager.GetString("UpdateFoldersMenuCaption", resourceCulture);
            }
        }
        
        public static string UpdateFromImportEventType {
            get {
                return ResourceManager.GetString("UpdateFromImportEventType", resourceCulture);
            }
        }
        
        public static string UpdateLinkEventType {
            get {
                return ResourceManager.GetString("UpdateLinkEventType", resourceCulture);
            }
        }
        
        public static string UpdateName {
            get {
                return ResourceManager.GetString("UpdateName", resourceCulture);
            }
        }
        
        public static string UpdateObjectStageEventType {
            get {
                return ResourceManager.GetString("UpdateObjectStageEventType", resourceCulture);
            }
        }
        
        public static string UpdatePercent {
            get {
                return ResourceManager.GetString("UpdatePercent", resourceCulture);
            }
        }
        
        public static string UpdatePercentCompleteTaskNotificationSubject {
            get {
                return ResourceManager.GetString("UpdatePercentCompleteTaskNotificationSubject", resourceCulture);
            }
        }
        
        public static string UpdatePercentCompleteTaskNotificationText {
            get {
                return ResourceManager.GetString("UpdatePercentCompleteTaskNotificationText", resourceCulture);
            }
        }
        
        public static string UpdateReferenceEventType {
            get {
                return ResourceManager.GetString("UpdateReferenceEventType", resourceCulture);
            }
        }
        
        public static string Updates {
            get {
                return ResourceManager.GetString("Updates", resourceCulture);
            }
        }
        
        public static string UpdateSchemeByModel {
            get {
                return ResourceManager.GetString("UpdateSchemeByModel", resourceCulture);
            }
        }
        
        public static string UpdateSignature {
            get {
                return ResourceManager.GetString("UpdateSignature", resourceCulture);
            }
        }
        
        public static string UpdateSignatureDate {
            get {
                return ResourceManager.GetString("UpdateSignatureDate", resourceCulture);
            }
        }
        
        public static string UpdateSignatureEventType {
            get {
                return ResourceManager.GetString("UpdateSignatureEventType", resourceCulture);
            }
        }
        
        public static string UpdateStartText {
            get {
                return ResourceManager.GetString("UpdateStartText", resourceCulture);
            }
        }
        
        public static string UpdateToolsData {
            get {
                return ResourceManager.GetString("UpdateToolsData", resourceCulture);
            }
        }
        
        public static string UpdateToolsReferencesTree {
            get {
                return ResourceManager.GetString("UpdateToolsReferencesTree", resourceCulture);
            }
        }
        
        public static string UpdateValueInDefaulListMenuCaption {
            get {
                return ResourceManager.GetString("UpdateValueInDefaulListMenuCaption", resourceCulture);
            }
        }
        
        public static string UpdatingModelByScheme {
            get {
                return ResourceManager.GetString("UpdatingModelByScheme", resourceCulture);
            }
        }
        
        public static string UpdatingText {
            get {
                return ResourceManager.GetString("UpdatingText", resourceCulture);
            }
        }
        
        public static string UpdatReferenceClassEventType {
            get {
                return ResourceManager.GetString("UpdatReferenceClassEventType", resourceCulture);
            }
        }
        
        public static string UpdatReferenceParameterEventType {
            get {
                return ResourceManager.GetString("UpdatReferenceParameterEventType", resourceCulture);
            }
        }
        
        public static string UploadingFiles {
            get {
                return ResourceManager.GetString("UploadingFiles", resourceCulture);
            }
        }
        
        public static string UpMenuCaption {
            get {
                return ResourceManager.GetString("UpMenuCaption", resourceCulture);
            }
        }
        
        public static string Uri {
            get {
                return ResourceManager.GetString("Uri", resourceCulture);
            }
        }
        
        public static string UsageInStructures {
            get {
                return ResourceManager.GetString("UsageInStructures", resourceCulture);
            }
        }
        
        public static string Use {
            get {
                return ResourceManager.GetString("Use", resourceCulture);
            }
        }
        
        public static string UseAllSignatureTypes {
            get {
                return ResourceManager.GetString("UseAllSignatureTypes", resourceCulture);
            }
        }
        
        public static string UseBaseClassIcon {
            get {
                return ResourceManager.GetString("UseBaseClassIcon", resourceCulture);
            }
        }
        
        public static string UseBaseClassSettingsText {
            get {
                return ResourceManager.GetString("UseBaseClassSettingsText", resourceCulture);
            }
        }
        
        public static string UseConfigurationSettingsCaption {
            get {
                return ResourceManager.GetString("UseConfigurationSettingsCaption", resourceCulture);
            }
        }
        
        public static string UseConfigurationSettingsPanel {
            get {
                return ResourceManager.GetString("UseConfigurationSettingsPanel", resourceCulture);
            }
        }
        
        public static string UseCurrentFileByDefaultText {
            get {
                return ResourceManager.GetString("UseCurrentFileByDefaultText", resourceCulture);
            }
        }
        
        public static string UseCurrentScale {
            get {
                return ResourceManager.GetString("UseCurrentScale", resourceCulture);
            }
        }
        
        public static string Used {
            get {
                return ResourceManager.GetString("Used", resourceCulture);
            }
        }
        
        public static string UseDefaultSettings {
            get {
                return ResourceManager.GetString("UseDefaultSettings", resourceCulture);
            }
        }
        
        public static string UsedInClient {
            get {
                return ResourceManager.GetString("UsedInClient", resourceCulture);
            }
        }
        
        public static string UsedInDialog {
            get {
                return ResourceManager.GetString("UsedInDialog", resourceCulture);
            }
        }
        
        public static string UsedInPanel {
            get {
                return ResourceManager.GetString("UsedInPanel", resourceCulture);
            }
        }
        
        public static string UsedKitsText {
            get {
                return ResourceManager.GetString("UsedKitsText", resourceCulture);
            }
        }
        
        public static string UsedModulesText {
            get {
                return ResourceManager.GetString("UsedModulesText", resourceCulture);
            }
        }
        
        public static string UseDocsAccountData {
            get {
                return ResourceManager.GetString("UseDocsAccountData", resourceCulture);
            }
        }
        
        public static string UseExplicitMode {
            get {
                return ResourceManager.GetString("UseExplicitMode", resourceCulture);
            }
        }
        
        public static string UseFiltrationForDefinition {
            get {
                return ResourceManager.GetString("UseFiltrationForDefinition", resourceCulture);
            }
        }
        
        public static string UseFloatingPanels {
            get {
                return ResourceManager.GetString("UseFloatingPanels", resourceCulture);
            }
        }
        
        public static string UseFolderViewContextCommandMenuCaption {
            get {
                return ResourceManager.GetString("UseFolderViewContextCommandMenuCaption", resourceCulture);
            }
        }
        
        public static string UseFolderViewContextCommandMenuHint {
            get {
                return ResourceManager.GetString("UseFolderViewContextCommandMenuHint", resourceCulture);
            }
        }
        
        public static string UseForLogin {
            get {
                return ResourceManager.GetString("UseForLogin", resourceCulture);
            }
        }
        
        public static string UseForViewingText {
            get {
                return ResourceManager.GetString("UseForViewingText", resourceCulture);
            }
        }
        
        public static string UseGlobalCalendarText {
            get {
                return ResourceManager.GetString("UseGlobalCalendarText", resourceCulture);
            }
        }
        
        public static string UseGuid {
            get {
                return ResourceManager.GetString("UseGuid", resourceCulture);
            }
        }
        
        public static string UseGuidMode {
            get {
                return ResourceManager.GetString("UseGuidMode", resourceCulture);
            }
        }
        
        public static string UseInComparisonColumnCaption {
            get {
                return ResourceManager.GetString("UseInComparisonColumnCaption", resourceCulture);
            }
        }
        
        public static string UseInConfigurationsText {
            get {
                return ResourceManager.GetString("UseInConfigurationsText", resourceCulture);
            }
        }
        
        public static string UseInheritClassesText {
            get {
                return ResourceManager.GetString("UseInheritClassesText", resourceCulture);
            }
        }
        
        public static string UseInStructure {
            get {
                return ResourceManager.GetString("UseInStructure", resourceCulture);
            }
        }
        
        public static string UseInStructuresCommandCaption {
            get {
                return ResourceManager.GetString("UseInStructuresCommandCaption", resourceCulture);
            }
        }
        
        public static string UseInteractiveLinks {
            get {
                return ResourceManager.GetString("UseInteractiveLinks", resourceCulture);
            }
        }
        
        public static string UseLayoutItemsNamesText {
            get {
                return ResourceManager.GetString("UseLayoutItemsNamesText", resourceCulture);
            }
        }
        
        public static string UseLinkAsList {
            get {
                return ResourceManager.GetString("UseLinkAsList", resourceCulture);
            }
        }
        
        public static string UseMainMenuSettings {
            get {
                return ResourceManager.GetString("UseMainMenuSettings", resourceCulture);
            }
        }
        
        public static string UseOrderCaption {
            get {
                return ResourceManager.GetString("UseOrderCaption", resourceCulture);
            }
        }
        
        public static string UsePackageCaption {
            get {
                return ResourceManager.GetString("UsePackageCaption", resourceCulture);
            }
        }
        
        public static string UsePointIntegration {
            get {
                return ResourceManager.GetString("UsePointIntegration", resourceCulture);
            }
        }
        
        public static string UseProxyServer {
            get {
                return ResourceManager.GetString("UseProxyServer", resourceCulture);
            }
        }
        
        public static string User {
            get {
                return ResourceManager.GetString("User", resourceCulture);
            }
        }
        
        public static string UserAuthentication {
            get {
                return ResourceManager.GetString("UserAuthentication", resourceCulture);
            }
        }
        
        public static string UserByCredentialsChangedAssignmentStateText {
            get {
                return ResourceManager.GetString("UserByCredentialsChangedAssignmentStateText", resourceCulture);
            }
        }
        
        public static string UserChangedAssignmentStateText {
            get {
                return ResourceManager.GetString("UserChangedAssignmentStateText", resourceCulture);
            }
        }
        
        public static string UserColumn {
            get {
                return ResourceManager.GetString("UserColumn", resourceCulture);
            }
        }
        
        public static string UserCommandMenuCaption {
            get {
                return ResourceManager.GetString("UserCommandMenuCaption", resourceCulture);
            }
        }
        
        public static string UserCommentText {
            get {
                return ResourceManager.GetString("UserCommentText", resourceCulture);
            }
        }
        
        public static string UserControlSettingsText {
            get {
                return ResourceManager.GetString("UserControlSettingsText", resourceCulture);
            }
        }
        
        public static string UserControlsText {
            get {
                return ResourceManager.GetString("UserControlsText", resourceCulture);
            }
        }
        
        public static string UserControlText {
            get {
                return ResourceManager.GetString("UserControlText", resourceCulture);
            }
        }
        
        public static string UserCreatedObject {
            get {
                return ResourceManager.GetString("UserCreatedObject", resourceCulture);
            }
        }
        
        public static string UserDialog {
            get {
                return ResourceManager.GetString("UserDialog", resourceCulture);
            }
        }
        
        public static string UserDialogProperties {
            get {
                return ResourceManager.GetString("UserDialogProperties", resourceCulture);
            }
        }
        
        public static string UserDialogs {
            get {
                return ResourceManager.GetString("UserDialogs", resourceCulture);
            }
        }
        
        public static string UserEditingObject {
            get {
                return ResourceManager.GetString("UserEditingObject", resourceCulture);
            }
        }
        
        public static string UseRegex {
            get {
                return ResourceManager.GetString("UseRegex", resourceCulture);
            }
        }
        
        public static string UserEvent {
            get {
                return ResourceManager.GetString("UserEvent", resourceCulture);
            }
        }
        
        public static string UserEventCaptionDisplayMode {
            get {
                return ResourceManager.GetString("UserEventCaptionDisplayMode", resourceCulture);
            }
        }
        
        public static string UserEventEndInMenuPosition {
            get {
                return ResourceManager.GetString("UserEventEndInMenuPosition", resourceCulture);
            }
        }
        
        public static string UserEventFirstInDialogToolbarPosition {
            get {
                return ResourceManager.GetString("UserEventFirstInDialogToolbarPosition", resourceCulture);
            }
        }
        
        public static string UserEventFirstInMenuPosition {
            get {
                return ResourceManager.GetString("UserEventFirstInMenuPosition", resourceCulture);
            }
        }
        
        public static string UserEventFirstInOperationsPosition {
            get {
                return ResourceManager.GetString("UserEventFirstInOperationsPosition", resourceCulture);
            }
        }
        
        public static string UserEventFirstInPanelToolbarPosition {
            get {
                return ResourceManager.GetString("UserEventFirstInPanelToolbarPosition", resourceCulture);
            }
        }
        
        public static string UserEventFirstInToolbarPosition {
            get {
                return ResourceManager.GetString("UserEventFirstInToolbarPosition", resourceCulture);
            }
        }
        
        public static string UserEventIconCaptionDisplayMode {
            get {
                return ResourceManager.GetString("UserEventIconCaptionDisplayMode", resourceCulture);
            }
        }
        
        public static string UserEventIconDisplayMode {
            get {
                return ResourceManager.GetString("UserEventIconDisplayMode", resourceCulture);
            }
        }
        
        public static string UserEventInOperationsAdvancedMenu {
            get {
                return ResourceManager.GetString("UserEventInOperationsAdvancedMenu", resourceCulture);
            }
        }
        
        public static string UserEventLastInDialogToolbarPosition {
            get {
                return ResourceManager.GetString("UserEventLastInDialogToolbarPosition", resourceCulture);
            }
        }
        
        public static string UserEventLastInMenuPosition {
            get {
                return ResourceManager.GetString("UserEventLastInMenuPosition", resourceCulture);
            }
        }
        
        public static string UserEventLastInOperationsPosition {
            get {
                return ResourceManager.GetString("UserEventLastInOperationsPosition", resourceCulture);
            }
        }
        
        public static string UserEventLastInPanelToolbarPosition {
            get {
                return ResourceManager.GetString("UserEventLastInPanelToolbarPosition", resourceCulture);
            }
        }
        
        public static string UserEventLastInToolbarPosition {
            get {
                return ResourceManager.GetString("UserEventLastInToolbarPosition", resourceCulture);
            }
        }
        
        public static string UserEvents {
            get {
                return ResourceManager.GetString("UserEvents", resourceCulture);
            }
        }
        
        public static string UserEventStartInMenuPosition {
            get {
                return ResourceManager.GetString("UserEventStartInMenuPosition", resourceCulture);
            }
        }
        
        public static string UserFilter {
            get {
                return ResourceManager.GetString("UserFilter", resourceCulture);
            }
        }
        
        public static string UserFolder {
            get {
                return ResourceManager.GetString("UserFolder", resourceCulture);
            }
        }
        
        public static string UserFolderNameIsNotUnique {
            get {
                return ResourceManager.GetString("UserFolderNameIsNotUnique", resourceCulture);
            }
        }
        
        public static string UserFolderNameIsNull {
            get {
                return ResourceManager.GetString("UserFolderNameIsNull", resourceCulture);
            }
        }
        
        public static string UserFolderType {
            get {
                return ResourceManager.GetString("UserFolderType", resourceCulture);
            }
        }
        
        public static string UserGuid {
            get {
                return ResourceManager.GetString("UserGuid", resourceCulture);
            }
        }
        
        public static string UserId {
            get {
                return ResourceManager.GetString("UserId", resourceCulture);
            }
        }
        
        public static string UserInformation {
            get {
                return ResourceManager.GetString("UserInformation", resourceCulture);
            }
        }
        
        public static string UserNameDescription {
            get {
                return ResourceManager.GetString("UserNameDescription", resourceCulture);
            }
        }
        
        public static string UserNameText {
            get {
                return ResourceManager.GetString("UserNameText", resourceCulture);
            }
        }
        
        public static string UserNotFoundFormat {
            get {
                return ResourceManager.GetString("UserNotFoundFormat", resourceCulture);
            }
        }
        
        public static string UseRowColorAlternation {
            get {
                return ResourceManager.GetString("UseRowColorAlternation", resourceCulture);
            }
        }
        
        public static string UserPage {
            get {
                return ResourceManager.GetString("UserPage", resourceCulture);
            }
        }
        
        public static string UserParameters {
            get {
                return ResourceManager.GetString("UserParameters", resourceCulture);
            }
        }
        
        public static string Users {
            get {
                return ResourceManager.GetString("Users", resourceCulture);
            }
        }
        
        public static string UsersAdministratonText {
            get {
                return ResourceManager.GetString("UsersAdministratonText", resourceCulture);
            }
        }
        
        public static string UsersAndGroupsWithAccess {
            get {
                return ResourceManager.GetString("UsersAndGroupsWithAccess", resourceCulture);
            }
        }
        
        public static string UserSearchAreaNameText {
            get {
                return ResourceManager.GetString("UserSearchAreaNameText", resourceCulture);
            }
        }
        
        public static string UsersReferenceCategoryNameText {
            get {
                return ResourceManager.GetString("UsersReferenceCategoryNameText", resourceCulture);
            }
        }
        
        public static string UsersText {
            get {
                return ResourceManager.GetString("UsersText", resourceCulture);
            }
        }
        
        public static string UsersUseType {
            get {
                return ResourceManager.GetString("UsersUseType", resourceCulture);
            }
        }
        
        public static string UserTemplatesText {
            get {
                return ResourceManager.GetString("UserTemplatesText", resourceCulture);
            }
        }
        
        public static string UserTypeChangeDialogText {
            get {
                return ResourceManager.GetString("UserTypeChangeDialogText", resourceCulture);
            }
        }
        
        public static string UserUncompletedTaskText {
            get {
                return ResourceManager.GetString("UserUncompletedTaskText", resourceCulture);
            }
        }
        
        public static string UserVariable {
            get {
                return ResourceManager.GetString("UserVariable", resourceCulture);
            }
        }
        
        public static string UseSmtpSSLText {
            get {
                return ResourceManager.GetString("UseSmtpSSLText", resourceCulture);
            }
        }
        
        public static string UseSpecialDialog {
            get {
                return ResourceManager.GetString("UseSpecialDialog", resourceCulture);
            }
        }
        
        public static string UseSpecialObjectFormat {
            get {
                return ResourceManager.GetString("UseSpecialObjectFormat", resourceCulture);
            }
        }
        
        public static string UseStartOfWeek {
            get {
                return ResourceManager.GetString("UseStartOfWeek", resourceCulture);
            }
        }
        
        public static string UseTasksByAccessText {
            get {
                return ResourceManager.GetString("UseTasksByAccessText", resourceCulture);
            }
        }
        
        public static string UsingExistObjectText {
            get {
                return ResourceManager.GetString("UsingExistObjectText", resourceCulture);
            }
        }
        
        public static string UsingInOperations {
            get {
                return ResourceManager.GetString("UsingInOperations", resourceCulture);
            }
        }
        
        public static string UsingTypeColumnText {
            get {
                return ResourceManager.GetString("UsingTypeColumnText", resourceCulture);
            }
        }
        
        public static string UtcZone {
            get {
                return ResourceManager.GetString("UtcZone", resourceCulture);
            }
        }
        
        public static string ValidationColumnName {
            get {
                return ResourceManager.GetString("ValidationColumnName", resourceCulture);
            }
        }
        
        public static string ValidationError {
            get {
                return ResourceManager.GetString("ValidationError", resourceCulture);
            }
        }
        
        public static string ValidationFunction {
            get {
                return ResourceManager.GetString("ValidationFunction", resourceCulture);
            }
        }
        
        public static string ValueChangedText {
            get {
                return ResourceManager.GetString("ValueChangedText", resourceCulture);
            }
        }
        
        public static string ValueContainsText {
            get {
                return ResourceManager.GetString("ValueContainsText", resourceCulture);
            }
        }
        
        public static string ValueGroupOperatorUnipathTooltipText {
            get {
                return ResourceManager.GetString("ValueGroupOperatorUnipathTooltipText", resourceCulture);
            }
        }
        
        public static string ValueInCentimeters {
            get {
                return ResourceManager.GetString("ValueInCentimeters", resourceCulture);
            }
        }
        
        public static string ValueIncluded {
            get {
                return ResourceManager.GetString("ValueIncluded", resourceCulture);
            }
        }
        
        public static string ValueInput {
            get {
                return ResourceManager.GetString("ValueInput", resourceCulture);
            }
        }
        
        public static string ValueIsNotSetFormat {
            get {
                return ResourceManager.GetString("ValueIsNotSetFormat", resourceCulture);
            }
        }
        
        public static string ValueLessThanText {
            get {
                return ResourceManager.GetString("ValueLessThanText", resourceCulture);
            }
        }
        
        public static string ValueList {
            get {
                return ResourceManager.GetString("ValueList", resourceCulture);
            }
        }
        
        public static string ValueListText {
            get {
                return ResourceManager.GetString("ValueListText", resourceCulture);
            }
        }
        
        public static string ValueOfVariableText {
            get {
                return ResourceManager.GetString("ValueOfVariableText", resourceCulture);
            }
        }
        
        public static string ValueOneText {
            get {
                return ResourceManager.GetString("ValueOneText", resourceCulture);
            }
        }
        
        public static string ValueReplaceInArrayByIndexOperatorUnipathTooltipText {
            get {
                return ResourceManager.GetString("ValueReplaceInArrayByIndexOperatorUnipathTooltipText", resourceCulture);
            }
        }
        
        public static string ValueReplaceTupleItemOperatorUnipathTooltipText {
            get {
                return ResourceManager.GetString("ValueReplaceTupleItemOperatorUnipathTooltipText", resourceCulture);
            }
        }
        
        public static string ValueSelectionText {
            get {
                return ResourceManager.GetString("ValueSelectionText", resourceCulture);
            }
        }
        
        public static string ValueSetterText {
            get {
                return ResourceManager.GetString("ValueSetterText", resourceCulture);
            }
        }
        
        public static string ValuesListAddingPathCaption {
            get {
                return ResourceManager.GetString("ValuesListAddingPathCaption", resourceCulture);
            }
        }
        
        public static string ValuesListAddingPathLevelCaption {
            get {
                return ResourceManager.GetString("ValuesListAddingPathLevelCaption", resourceCulture);
            }
        }
        
        public static string ValuesListIsEditableValue {
            get {
                return ResourceManager.GetString("ValuesListIsEditableValue", resourceCulture);
            }
        }
        
        public static string ValuesText {
            get {
                return ResourceManager.GetString("ValuesText", resourceCulture);
            }
        }
        
        public static string ValueText {
            get {
                return ResourceManager.GetString("ValueText", resourceCulture);
            }
        }
        
        public static string ValueToStringText {
            get {
                return ResourceManager.GetString("ValueToStringText", resourceCulture);
            }
        }
        
        public static string ValueTwoText {
            get {
                return ResourceManager.GetString("ValueTwoText", resourceCulture);
            }
        }
        
        public static string ValueType {
            get {
                return ResourceManager.GetString("ValueType", resourceCulture);
            }
        }
        
        public static string ValueUnitText {
            get {
                return ResourceManager.GetString("ValueUnitText", resourceCulture);
            }
        }
        
        public static string VarBinaryParameterTypeText {
            get {
                return ResourceManager.GetString("VarBinaryParameterTypeText", resourceCulture);
            }
        }
        
        public static string VarCharParameterTypeText {
            get {
                return ResourceManager.GetString("VarCharParameterTypeText", resourceCulture);
            }
        }
        
        public static string Variable {
            get {
                return ResourceManager.GetString("Variable", resourceCulture);
            }
        }
        
        public static string VariableComment {
            get {
                return ResourceManager.GetString("VariableComment", resourceCulture);
            }
        }
        
        public static string VariableForSetNotSelected {
            get {
                return ResourceManager.GetString("VariableForSetNotSelected", resourceCulture);
            }
        }
    }
}
