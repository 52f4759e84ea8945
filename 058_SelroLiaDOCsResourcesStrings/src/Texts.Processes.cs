namespace SelroLia.DOCs.Resources.Strings {
    /// <summary>
    ///   Strings the processes plug-in (054) reads here.
    /// </summary>
    public partial class Texts {
        
        /// <summary>
        ///   Looks up a localized string similar to Comments.
        /// </summary>
        public static string CommentsText {
            get {
                return ResourceManager.GetString("CommentsText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Condition with formula.
        /// </summary>
        public static string ConditionWithFormulaText {
            get {
                return ResourceManager.GetString("ConditionWithFormulaText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Constant.
        /// </summary>
        public static string ConstantText {
            get {
                return ResourceManager.GetString("ConstantText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Duration.
        /// </summary>
        public static string DurationText {
            get {
                return ResourceManager.GetString("DurationText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dynamic type.
        /// </summary>
        public static string DynamicTypeText {
            get {
                return ResourceManager.GetString("DynamicTypeText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to End time.
        /// </summary>
        public static string EndTime {
            get {
                return ResourceManager.GetString("EndTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Event.
        /// </summary>
        public static string Event {
            get {
                return ResourceManager.GetString("Event", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Executor.
        /// </summary>
        public static string ExecutorText {
            get {
                return ResourceManager.GetString("ExecutorText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is common.
        /// </summary>
        public static string IsCommon {
            get {
                return ResourceManager.GetString("IsCommon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No executor provider state exception: {0}.
        /// </summary>
        public static string NoExecutorProviderStateExceptionFormat {
            get {
                return ResourceManager.GetString("NoExecutorProviderStateExceptionFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object parameter.
        /// </summary>
        public static string ObjectParameterText {
            get {
                return ResourceManager.GetString("ObjectParameterText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object selection.
        /// </summary>
        public static string ObjectSelection {
            get {
                return ResourceManager.GetString("ObjectSelection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object selection dialog.
        /// </summary>
        public static string ObjectSelectionDialogText {
            get {
                return ResourceManager.GetString("ObjectSelectionDialogText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Process is already running exception.
        /// </summary>
        public static string ProcessIsAlreadyRunningException {
            get {
                return ResourceManager.GetString("ProcessIsAlreadyRunningException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Run of business process.
        /// </summary>
        public static string RunOfBusinessProcessText {
            get {
                return ResourceManager.GetString("RunOfBusinessProcessText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Run process task action routing table error.
        /// </summary>
        public static string RunProcessTaskAction_RoutingTable_Error {
            get {
                return ResourceManager.GetString("RunProcessTaskAction_RoutingTable_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Server task is disabled: {0}.
        /// </summary>
        public static string ServerTaskIsDisabledFormat {
            get {
                return ResourceManager.GetString("ServerTaskIsDisabledFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Server task is not saved: {0}.
        /// </summary>
        public static string ServerTaskIsNotSavedFormat {
            get {
                return ResourceManager.GetString("ServerTaskIsNotSavedFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Solution.
        /// </summary>
        public static string SolutionText {
            get {
                return ResourceManager.GetString("SolutionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start time.
        /// </summary>
        public static string StartTime {
            get {
                return ResourceManager.GetString("StartTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to State.
        /// </summary>
        public static string StateText {
            get {
                return ResourceManager.GetString("StateText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Systems.
        /// </summary>
        public static string Systems {
            get {
                return ResourceManager.GetString("Systems", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Task column name.
        /// </summary>
        public static string TaskColumnName {
            get {
                return ResourceManager.GetString("TaskColumnName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Task count.
        /// </summary>
        public static string TaskCount {
            get {
                return ResourceManager.GetString("TaskCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Term filter.
        /// </summary>
        public static string TermFilterText {
            get {
                return ResourceManager.GetString("TermFilterText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Thread count.
        /// </summary>
        public static string ThreadCount {
            get {
                return ResourceManager.GetString("ThreadCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Thread id.
        /// </summary>
        public static string ThreadId {
            get {
                return ResourceManager.GetString("ThreadId", resourceCulture);
            }
        }
    }
}
