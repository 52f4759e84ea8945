namespace SelroLia.DOCs.Model.Processes.Resources.Strings
{
    /// <summary>
    ///   Strings of the processes plug-in (054): the keys its files read; the sources hold no designer or .resx for them.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Texts
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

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
                    var temp = new global::System.Resources.ResourceManager("SelroLia.DOCs.Model.Processes.Resources.Strings.Texts", typeof(Texts).Assembly);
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

        /// <summary>
        ///   Looks up a localized string similar to Accepting time.
        /// </summary>
        public static string AcceptingTimeText
        {
            get
            {
                return ResourceManager.GetString("AcceptingTimeText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Access category name.
        /// </summary>
        public static string AccessCategoryNameText
        {
            get
            {
                return ResourceManager.GetString("AccessCategoryNameText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Action parameter.
        /// </summary>
        public static string ActionParameterText
        {
            get
            {
                return ResourceManager.GetString("ActionParameterText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Active action.
        /// </summary>
        public static string ActiveAction
        {
            get
            {
                return ResourceManager.GetString("ActiveAction", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Active action default name.
        /// </summary>
        public static string ActiveActionDefaultName
        {
            get
            {
                return ResourceManager.GetString("ActiveActionDefaultName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Active action deleted: {0}.
        /// </summary>
        public static string ActiveActionDeletedFormat
        {
            get
            {
                return ResourceManager.GetString("ActiveActionDeletedFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Active action not found and guid object: {0}.
        /// </summary>
        public static string ActiveActionNotFoundAndGuidObjectFormat
        {
            get
            {
                return ResourceManager.GetString("ActiveActionNotFoundAndGuidObjectFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Active action not found error.
        /// </summary>
        public static string ActiveActionNotFoundError
        {
            get
            {
                return ResourceManager.GetString("ActiveActionNotFoundError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Active actions reference.
        /// </summary>
        public static string ActiveActionsReference
        {
            get
            {
                return ResourceManager.GetString("ActiveActionsReference", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Adding objects.
        /// </summary>
        public static string AddingObjectsText
        {
            get
            {
                return ResourceManager.GetString("AddingObjectsText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Agreement object comment.
        /// </summary>
        public static string AgreementObjectComment
        {
            get
            {
                return ResourceManager.GetString("AgreementObjectComment", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Allows specify comment hint.
        /// </summary>
        public static string AllowsSpecifyCommentHint
        {
            get
            {
                return ResourceManager.GetString("AllowsSpecifyCommentHint", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Already running process with such object.
        /// </summary>
        public static string AlreadyRunningProcessWithSuchObject
        {
            get
            {
                return ResourceManager.GetString("AlreadyRunningProcessWithSuchObject", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Already running process with such objects.
        /// </summary>
        public static string AlreadyRunningProcessWithSuchObjects
        {
            get
            {
                return ResourceManager.GetString("AlreadyRunningProcessWithSuchObjects", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Appendant objects.
        /// </summary>
        public static string AppendantObjects
        {
            get
            {
                return ResourceManager.GetString("AppendantObjects", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Appendant objects process activity description.
        /// </summary>
        public static string AppendantObjectsProcessActivityDescription
        {
            get
            {
                return ResourceManager.GetString("AppendantObjectsProcessActivityDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Assign process name.
        /// </summary>
        public static string AssignProcessNameText
        {
            get
            {
                return ResourceManager.GetString("AssignProcessNameText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Assign value to child variable.
        /// </summary>
        public static string AssignValueToChildVariableText
        {
            get
            {
                return ResourceManager.GetString("AssignValueToChildVariableText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Assign value to variable.
        /// </summary>
        public static string AssignValueToVariableText
        {
            get
            {
                return ResourceManager.GetString("AssignValueToVariableText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Attached object process activity description.
        /// </summary>
        public static string AttachedObjectProcessActivityDescription
        {
            get
            {
                return ResourceManager.GetString("AttachedObjectProcessActivityDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Attached objects process activity description.
        /// </summary>
        public static string AttachedObjectsProcessActivityDescription
        {
            get
            {
                return ResourceManager.GetString("AttachedObjectsProcessActivityDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Before creating task.
        /// </summary>
        public static string BeforeCreatingTaskText
        {
            get
            {
                return ResourceManager.GetString("BeforeCreatingTaskText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Before user decided UI.
        /// </summary>
        public static string BeforeUserDecidedUIText
        {
            get
            {
                return ResourceManager.GetString("BeforeUserDecidedUIText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Begin object comment.
        /// </summary>
        public static string BeginObjectComment
        {
            get
            {
                return ResourceManager.GetString("BeginObjectComment", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Begin set parameters in process wizard event name.
        /// </summary>
        public static string BeginSetParametersInProcessWizardEventName
        {
            get
            {
                return ResourceManager.GetString("BeginSetParametersInProcessWizardEventName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Beginning of execution state.
        /// </summary>
        public static string BeginningOfExecutionStateText
        {
            get
            {
                return ResourceManager.GetString("BeginningOfExecutionStateText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Branch failure rule detail name: {0}, {1}, {2}.
        /// </summary>
        public static string BranchFailureRuleDetailNameFormat
        {
            get
            {
                return ResourceManager.GetString("BranchFailureRuleDetailNameFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Business process context.
        /// </summary>
        public static string BusinessProcessContextText
        {
            get
            {
                return ResourceManager.GetString("BusinessProcessContextText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Business processes.
        /// </summary>
        public static string BusinessProcessesText
        {
            get
            {
                return ResourceManager.GetString("BusinessProcessesText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Change assignment action.
        /// </summary>
        public static string ChangeAssignmentActionText
        {
            get
            {
                return ResourceManager.GetString("ChangeAssignmentActionText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Change delay duration.
        /// </summary>
        public static string ChangeDelayDurationText
        {
            get
            {
                return ResourceManager.GetString("ChangeDelayDurationText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Change duration in process.
        /// </summary>
        public static string ChangeDurationInProcessText
        {
            get
            {
                return ResourceManager.GetString("ChangeDurationInProcessText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Change mail item action.
        /// </summary>
        public static string ChangeMailItemActionText
        {
            get
            {
                return ResourceManager.GetString("ChangeMailItemActionText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Change normative duration.
        /// </summary>
        public static string ChangeNormativeDurationText
        {
            get
            {
                return ResourceManager.GetString("ChangeNormativeDurationText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Change plan duration.
        /// </summary>
        public static string ChangePlanDurationText
        {
            get
            {
                return ResourceManager.GetString("ChangePlanDurationText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Change process action action.
        /// </summary>
        public static string ChangeProcessActionActionText
        {
            get
            {
                return ResourceManager.GetString("ChangeProcessActionActionText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Change process action.
        /// </summary>
        public static string ChangeProcessActionText
        {
            get
            {
                return ResourceManager.GetString("ChangeProcessActionText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Changing access object comment.
        /// </summary>
        public static string ChangingAccessObjectComment
        {
            get
            {
                return ResourceManager.GetString("ChangingAccessObjectComment", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Checking roles in sets.
        /// </summary>
        public static string CheckingRolesInSetsText
        {
            get
            {
                return ResourceManager.GetString("CheckingRolesInSetsText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Child procedure.
        /// </summary>
        public static string ChildProcedureText
        {
            get
            {
                return ResourceManager.GetString("ChildProcedureText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Class.
        /// </summary>
        public static string Class
        {
            get
            {
                return ResourceManager.GetString("Class", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Client side macros comment.
        /// </summary>
        public static string ClientSideMacrosComment
        {
            get
            {
                return ResourceManager.GetString("ClientSideMacrosComment", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Comment.
        /// </summary>
        public static string Comment
        {
            get
            {
                return ResourceManager.GetString("Comment", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Comment.
        /// </summary>
        public static string CommentText
        {
            get
            {
                return ResourceManager.GetString("CommentText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Comments.
        /// </summary>
        public static string CommentsText
        {
            get
            {
                return ResourceManager.GetString("CommentsText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Completed task status.
        /// </summary>
        public static string CompletedTaskStatusText
        {
            get
            {
                return ResourceManager.GetString("CompletedTaskStatusText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Completion of business process.
        /// </summary>
        public static string CompletionOfBusinessProcessText
        {
            get
            {
                return ResourceManager.GetString("CompletionOfBusinessProcessText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Completion of execution state.
        /// </summary>
        public static string CompletionOfExecutionStateText
        {
            get
            {
                return ResourceManager.GetString("CompletionOfExecutionStateText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Complex condition branching comment.
        /// </summary>
        public static string ComplexConditionBranchingComment
        {
            get
            {
                return ResourceManager.GetString("ComplexConditionBranchingComment", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Condition branching comment.
        /// </summary>
        public static string ConditionBranchingComment
        {
            get
            {
                return ResourceManager.GetString("ConditionBranchingComment", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Condition with formula.
        /// </summary>
        public static string ConditionWithFormulaText
        {
            get
            {
                return ResourceManager.GetString("ConditionWithFormulaText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Constant.
        /// </summary>
        public static string ConstantText
        {
            get
            {
                return ResourceManager.GetString("ConstantText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Context data is corrupted exception.
        /// </summary>
        public static string ContextDataIsCorruptedException
        {
            get
            {
                return ResourceManager.GetString("ContextDataIsCorruptedException", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Create process process exception.
        /// </summary>
        public static string CreateProcessProcessExceptionText
        {
            get
            {
                return ResourceManager.GetString("CreateProcessProcessExceptionText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Creating object comment.
        /// </summary>
        public static string CreatingObjectComment
        {
            get
            {
                return ResourceManager.GetString("CreatingObjectComment", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Current active action.
        /// </summary>
        public static string CurrentActiveActionText
        {
            get
            {
                return ResourceManager.GetString("CurrentActiveActionText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Current process activity description.
        /// </summary>
        public static string CurrentProcessActivityDescription
        {
            get
            {
                return ResourceManager.GetString("CurrentProcessActivityDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Current process.
        /// </summary>
        public static string CurrentProcessText
        {
            get
            {
                return ResourceManager.GetString("CurrentProcessText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Default out branches rule detail text: {0}, {1}.
        /// </summary>
        public static string DefaultOutBranchesRuleDetailTextFormat
        {
            get
            {
                return ResourceManager.GetString("DefaultOutBranchesRuleDetailTextFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Delay of object comment.
        /// </summary>
        public static string DelayOfObjectComment
        {
            get
            {
                return ResourceManager.GetString("DelayOfObjectComment", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Delay to object comment.
        /// </summary>
        public static string DelayToObjectComment
        {
            get
            {
                return ResourceManager.GetString("DelayToObjectComment", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Delivery object comment.
        /// </summary>
        public static string DeliveryObjectComment
        {
            get
            {
                return ResourceManager.GetString("DeliveryObjectComment", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Do not set collection of objects exception.
        /// </summary>
        public static string DoNotSetCollectionOfObjectsException
        {
            get
            {
                return ResourceManager.GetString("DoNotSetCollectionOfObjectsException", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Do not specify set of roles.
        /// </summary>
        public static string DoNotSpecifySetOfRolesText
        {
            get
            {
                return ResourceManager.GetString("DoNotSpecifySetOfRolesText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Duration exception assignment body: {0}, {1}.
        /// </summary>
        public static string DurationExceptionAssignmentBody
        {
            get
            {
                return ResourceManager.GetString("DurationExceptionAssignmentBody", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Duration exception assignment body default: {0}.
        /// </summary>
        public static string DurationExceptionAssignmentBodyDefault
        {
            get
            {
                return ResourceManager.GetString("DurationExceptionAssignmentBodyDefault", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Duration exception assignment subject: {0}.
        /// </summary>
        public static string DurationExceptionAssignmentSubject
        {
            get
            {
                return ResourceManager.GetString("DurationExceptionAssignmentSubject", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Duration exception mail task body: {0}, {1}.
        /// </summary>
        public static string DurationExceptionMailTaskBody
        {
            get
            {
                return ResourceManager.GetString("DurationExceptionMailTaskBody", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Duration exception mail task body default: {0}.
        /// </summary>
        public static string DurationExceptionMailTaskBodyDefault
        {
            get
            {
                return ResourceManager.GetString("DurationExceptionMailTaskBodyDefault", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Duration exception mail task subject: {0}.
        /// </summary>
        public static string DurationExceptionMailTaskSubject
        {
            get
            {
                return ResourceManager.GetString("DurationExceptionMailTaskSubject", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Duration handler type.
        /// </summary>
        public static string DurationHandlerType
        {
            get
            {
                return ResourceManager.GetString("DurationHandlerType", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Duration.
        /// </summary>
        public static string DurationText
        {
            get
            {
                return ResourceManager.GetString("DurationText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Dynamic type.
        /// </summary>
        public static string DynamicTypeText
        {
            get
            {
                return ResourceManager.GetString("DynamicTypeText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Empty parameter detail text: {0}.
        /// </summary>
        public static string EmptyParameterDetailTextFormat
        {
            get
            {
                return ResourceManager.GetString("EmptyParameterDetailTextFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Empty to many detail text: {0}.
        /// </summary>
        public static string EmptyToManyDetailTextFormat
        {
            get
            {
                return ResourceManager.GetString("EmptyToManyDetailTextFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Empty to many link detail text: {0}.
        /// </summary>
        public static string EmptyToManyLinkDetailTextFormat
        {
            get
            {
                return ResourceManager.GetString("EmptyToManyLinkDetailTextFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Empty to many relation detail error: {0}.
        /// </summary>
        public static string EmptyToManyRelationDetailErrorFormat
        {
            get
            {
                return ResourceManager.GetString("EmptyToManyRelationDetailErrorFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Empty to many table detail text: {0}.
        /// </summary>
        public static string EmptyToManyTableDetailTextFormat
        {
            get
            {
                return ResourceManager.GetString("EmptyToManyTableDetailTextFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Empty to one detail text: {0}.
        /// </summary>
        public static string EmptyToOneDetailTextFormat
        {
            get
            {
                return ResourceManager.GetString("EmptyToOneDetailTextFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Empty to one relation detail error: {0}.
        /// </summary>
        public static string EmptyToOneRelationDetailErrorFormat
        {
            get
            {
                return ResourceManager.GetString("EmptyToOneRelationDetailErrorFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to End object comment.
        /// </summary>
        public static string EndObjectComment
        {
            get
            {
                return ResourceManager.GetString("EndObjectComment", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to End time.
        /// </summary>
        public static string EndTime
        {
            get
            {
                return ResourceManager.GetString("EndTime", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Enter start process event name.
        /// </summary>
        public static string EnterStartProcessEventName
        {
            get
            {
                return ResourceManager.GetString("EnterStartProcessEventName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Error while executing process to branch exception: {0}, {1}.
        /// </summary>
        public static string ErrorWhileExecutingProcessToBranchException
        {
            get
            {
                return ResourceManager.GetString("ErrorWhileExecutingProcessToBranchException", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Error while executing process to exception: {0}, {1}.
        /// </summary>
        public static string ErrorWhileExecutingProcessToException
        {
            get
            {
                return ResourceManager.GetString("ErrorWhileExecutingProcessToException", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Event.
        /// </summary>
        public static string Event
        {
            get
            {
                return ResourceManager.GetString("Event", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Event handler detail text: {0}, {1}, {2}.
        /// </summary>
        public static string EventHandlerDetailTextFormat
        {
            get
            {
                return ResourceManager.GetString("EventHandlerDetailTextFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No executor provider state: {0}.
        /// </summary>
        public static string NoExecutorProviderStateExceptionFormat
        {
            get
            {
                return ResourceManager.GetString("NoExecutorProviderStateExceptionFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Events handler provider_no entry point exception: {0}, {1}.
        /// </summary>
        public static string EventsHandlerProvider_NoEntryPointExceptionFormat
        {
            get
            {
                return ResourceManager.GetString("EventsHandlerProvider_NoEntryPointExceptionFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Exception block mail.
        /// </summary>
        public static string ExceptionBlockMailCaption
        {
            get
            {
                return ResourceManager.GetString("ExceptionBlockMailCaption", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Exception description body.
        /// </summary>
        public static string ExceptionDescriptionBody
        {
            get
            {
                return ResourceManager.GetString("ExceptionDescriptionBody", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Exception object comment.
        /// </summary>
        public static string ExceptionObjectComment
        {
            get
            {
                return ResourceManager.GetString("ExceptionObjectComment", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Exception wrapper_code fragment_format: {0}.
        /// </summary>
        public static string ExceptionWrapper_CodeFragment_format
        {
            get
            {
                return ResourceManager.GetString("ExceptionWrapper_CodeFragment_format", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Exception wrapper_exception type_format: {0}.
        /// </summary>
        public static string ExceptionWrapper_ExceptionType_format
        {
            get
            {
                return ResourceManager.GetString("ExceptionWrapper_ExceptionType_format", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Exception wrapper_help link_format: {0}.
        /// </summary>
        public static string ExceptionWrapper_HelpLink_format
        {
            get
            {
                return ResourceManager.GetString("ExceptionWrapper_HelpLink_format", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Exception wrapper_inner exception group.
        /// </summary>
        public static string ExceptionWrapper_InnerExceptionGroup
        {
            get
            {
                return ResourceManager.GetString("ExceptionWrapper_InnerExceptionGroup", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Exception wrapper_linked exception group.
        /// </summary>
        public static string ExceptionWrapper_LinkedExceptionGroup
        {
            get
            {
                return ResourceManager.GetString("ExceptionWrapper_LinkedExceptionGroup", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Exception wrapper_master group.
        /// </summary>
        public static string ExceptionWrapper_MasterGroup
        {
            get
            {
                return ResourceManager.GetString("ExceptionWrapper_MasterGroup", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Exception wrapper_master group: {0}, {1}.
        /// </summary>
        public static string ExceptionWrapper_MasterGroupFormat
        {
            get
            {
                return ResourceManager.GetString("ExceptionWrapper_MasterGroupFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Exception wrapper_message_format: {0}.
        /// </summary>
        public static string ExceptionWrapper_Message_format
        {
            get
            {
                return ResourceManager.GetString("ExceptionWrapper_Message_format", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Exception wrapper_source_format: {0}.
        /// </summary>
        public static string ExceptionWrapper_Source_format
        {
            get
            {
                return ResourceManager.GetString("ExceptionWrapper_Source_format", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Exception wrapper_stack trace_format: {0}.
        /// </summary>
        public static string ExceptionWrapper_StackTrace_format
        {
            get
            {
                return ResourceManager.GetString("ExceptionWrapper_StackTrace_format", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Exceptions_Procedure duration exception_message_: {0}, {1}.
        /// </summary>
        public static string Exceptions_ProcedureDurationException_Message_Format
        {
            get
            {
                return ResourceManager.GetString("Exceptions_ProcedureDurationException_Message_Format", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Exceptions_State duration exception_message_: {0}, {1}, {2}.
        /// </summary>
        public static string Exceptions_StateDurationException_Message_Format
        {
            get
            {
                return ResourceManager.GetString("Exceptions_StateDurationException_Message_Format", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Executor process activity description.
        /// </summary>
        public static string ExecutorProcessActivityDescription
        {
            get
            {
                return ResourceManager.GetString("ExecutorProcessActivityDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Executor.
        /// </summary>
        public static string ExecutorText
        {
            get
            {
                return ResourceManager.GetString("ExecutorText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Executors.
        /// </summary>
        public static string Executors
        {
            get
            {
                return ResourceManager.GetString("Executors", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Executors process activity description.
        /// </summary>
        public static string ExecutorsProcessActivityDescription
        {
            get
            {
                return ResourceManager.GetString("ExecutorsProcessActivityDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Executors.
        /// </summary>
        public static string ExecutorsText
        {
            get
            {
                return ResourceManager.GetString("ExecutorsText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Exit with many solutions exception.
        /// </summary>
        public static string ExitWithManySolutionsException
        {
            get
            {
                return ResourceManager.GetString("ExitWithManySolutionsException", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Expression.
        /// </summary>
        public static string ExpressionText
        {
            get
            {
                return ResourceManager.GetString("ExpressionText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Failed to abort entire chain of business processes.
        /// </summary>
        public static string FailedToAbortEntireChainOfBusinessProcessesText
        {
            get
            {
                return ResourceManager.GetString("FailedToAbortEntireChainOfBusinessProcessesText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Failed to create task exception.
        /// </summary>
        public static string FailedToCreateTaskException
        {
            get
            {
                return ResourceManager.GetString("FailedToCreateTaskException", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Filter not match run conditions.
        /// </summary>
        public static string FilterNotMatchRunConditions
        {
            get
            {
                return ResourceManager.GetString("FilterNotMatchRunConditions", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Finish process event name.
        /// </summary>
        public static string FinishProcessEventName
        {
            get
            {
                return ResourceManager.GetString("FinishProcessEventName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Finish set parameters in process wizard event name.
        /// </summary>
        public static string FinishSetParametersInProcessWizardEventName
        {
            get
            {
                return ResourceManager.GetString("FinishSetParametersInProcessWizardEventName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to For all roles must be associated set of roles.
        /// </summary>
        public static string ForAllRolesMustBeAssociatedSetOfRolesText
        {
            get
            {
                return ResourceManager.GetString("ForAllRolesMustBeAssociatedSetOfRolesText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to For role disabled user specified: {0}.
        /// </summary>
        public static string ForRoleDisabledUserSpecifiedText
        {
            get
            {
                return ResourceManager.GetString("ForRoleDisabledUserSpecifiedText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Formula.
        /// </summary>
        public static string Formula
        {
            get
            {
                return ResourceManager.GetString("Formula", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Formula select.
        /// </summary>
        public static string FormulaSelectText
        {
            get
            {
                return ResourceManager.GetString("FormulaSelectText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to From.
        /// </summary>
        public static string From
        {
            get
            {
                return ResourceManager.GetString("From", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to From.
        /// </summary>
        public static string FromCaption
        {
            get
            {
                return ResourceManager.GetString("FromCaption", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Get child variable value.
        /// </summary>
        public static string GetChildVariableValueText
        {
            get
            {
                return ResourceManager.GetString("GetChildVariableValueText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Get variable value.
        /// </summary>
        public static string GetVariableValueText
        {
            get
            {
                return ResourceManager.GetString("GetVariableValueText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Handler exception.
        /// </summary>
        public static string HandlerExceptionText
        {
            get
            {
                return ResourceManager.GetString("HandlerExceptionText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Handling exceptions in business process.
        /// </summary>
        public static string HandlingExceptionsInBusinessProcessText
        {
            get
            {
                return ResourceManager.GetString("HandlingExceptionsInBusinessProcessText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Hierarchy link.
        /// </summary>
        public static string HierarchyLinkText
        {
            get
            {
                return ResourceManager.GetString("HierarchyLinkText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to In object list of element invalid parameter: {0}, {1}, {2}.
        /// </summary>
        public static string InObjectListOfElementInvalidParameterText
        {
            get
            {
                return ResourceManager.GetString("InObjectListOfElementInvalidParameterText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Include appendant object process.
        /// </summary>
        public static string IncludeAppendantObjectProcessText
        {
            get
            {
                return ResourceManager.GetString("IncludeAppendantObjectProcessText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Include attached object process.
        /// </summary>
        public static string IncludeAttachedObjectProcessText
        {
            get
            {
                return ResourceManager.GetString("IncludeAttachedObjectProcessText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Interruption of business process.
        /// </summary>
        public static string InterruptionOfBusinessProcessText
        {
            get
            {
                return ResourceManager.GetString("InterruptionOfBusinessProcessText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Invalid list object no parameter exception: {0}, {1}, {2}.
        /// </summary>
        public static string InvalidListObjectNoParameterException
        {
            get
            {
                return ResourceManager.GetString("InvalidListObjectNoParameterException", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Invalid list object parameter exception: {0}, {1}, {2}.
        /// </summary>
        public static string InvalidListObjectParameterException
        {
            get
            {
                return ResourceManager.GetString("InvalidListObjectParameterException", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Is common.
        /// </summary>
        public static string IsCommon
        {
            get
            {
                return ResourceManager.GetString("IsCommon", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Is complete state.
        /// </summary>
        public static string IsCompleteStateText
        {
            get
            {
                return ResourceManager.GetString("IsCompleteStateText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Link.
        /// </summary>
        public static string Link
        {
            get
            {
                return ResourceManager.GetString("Link", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to List object not found.
        /// </summary>
        public static string ListObjectNotFoundText
        {
            get
            {
                return ResourceManager.GetString("ListObjectNotFoundText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Macro compile fail.
        /// </summary>
        public static string MacroCompileFail
        {
            get
            {
                return ResourceManager.GetString("MacroCompileFail", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Macros object comment.
        /// </summary>
        public static string MacrosObjectComment
        {
            get
            {
                return ResourceManager.GetString("MacrosObjectComment", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Mail field title_active action guid.
        /// </summary>
        public static string MailFieldTitle_ActiveActionGuid
        {
            get
            {
                return ResourceManager.GetString("MailFieldTitle_ActiveActionGuid", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Mail field title_procedure.
        /// </summary>
        public static string MailFieldTitle_Procedure
        {
            get
            {
                return ResourceManager.GetString("MailFieldTitle_Procedure", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Mail field title_procedure guid.
        /// </summary>
        public static string MailFieldTitle_ProcedureGuid
        {
            get
            {
                return ResourceManager.GetString("MailFieldTitle_ProcedureGuid", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Mail field title_process.
        /// </summary>
        public static string MailFieldTitle_Process
        {
            get
            {
                return ResourceManager.GetString("MailFieldTitle_Process", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Mail field title_process action guid.
        /// </summary>
        public static string MailFieldTitle_ProcessActionGuid
        {
            get
            {
                return ResourceManager.GetString("MailFieldTitle_ProcessActionGuid", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Mail field title_process guid.
        /// </summary>
        public static string MailFieldTitle_ProcessGuid
        {
            get
            {
                return ResourceManager.GetString("MailFieldTitle_ProcessGuid", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Mail field title_process status.
        /// </summary>
        public static string MailFieldTitle_ProcessStatus
        {
            get
            {
                return ResourceManager.GetString("MailFieldTitle_ProcessStatus", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Mail field title_state.
        /// </summary>
        public static string MailFieldTitle_State
        {
            get
            {
                return ResourceManager.GetString("MailFieldTitle_State", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Mail field title_state guid.
        /// </summary>
        public static string MailFieldTitle_StateGuid
        {
            get
            {
                return ResourceManager.GetString("MailFieldTitle_StateGuid", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Main process.
        /// </summary>
        public static string MainProcess
        {
            get
            {
                return ResourceManager.GetString("MainProcess", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Make decision time.
        /// </summary>
        public static string MakeDecisionTimeText
        {
            get
            {
                return ResourceManager.GetString("MakeDecisionTimeText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Max exits or entries validation exception.
        /// </summary>
        public static string MaxExitsOrEntriesValidationException
        {
            get
            {
                return ResourceManager.GetString("MaxExitsOrEntriesValidationException", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Move active action of business process.
        /// </summary>
        public static string MoveActiveActionOfBusinessProcessText
        {
            get
            {
                return ResourceManager.GetString("MoveActiveActionOfBusinessProcessText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Native exception task application body: {0}, {1}.
        /// </summary>
        public static string NativeExceptionTaskApplicationBody
        {
            get
            {
                return ResourceManager.GetString("NativeExceptionTaskApplicationBody", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Native exception task mail no state body: {0}, {1}.
        /// </summary>
        public static string NativeExceptionTaskMailNoStateBody
        {
            get
            {
                return ResourceManager.GetString("NativeExceptionTaskMailNoStateBody", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Native exception task no process body: {0}.
        /// </summary>
        public static string NativeExceptionTaskNoProcessBody
        {
            get
            {
                return ResourceManager.GetString("NativeExceptionTaskNoProcessBody", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Native exception task no process subject.
        /// </summary>
        public static string NativeExceptionTaskNoProcessSubject
        {
            get
            {
                return ResourceManager.GetString("NativeExceptionTaskNoProcessSubject", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Native exception task subject: {0}.
        /// </summary>
        public static string NativeExceptionTaskSubject
        {
            get
            {
                return ResourceManager.GetString("NativeExceptionTaskSubject", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Native handler type.
        /// </summary>
        public static string NativeHandlerType
        {
            get
            {
                return ResourceManager.GetString("NativeHandlerType", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No any work in procedure warning.
        /// </summary>
        public static string NoAnyWorkInProcedureWarning
        {
            get
            {
                return ResourceManager.GetString("NoAnyWorkInProcedureWarning", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No executor exception task body: {0}.
        /// </summary>
        public static string NoExecutorExceptionTaskBody
        {
            get
            {
                return ResourceManager.GetString("NoExecutorExceptionTaskBody", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No executor exception task subject: {0}.
        /// </summary>
        public static string NoExecutorExceptionTaskSubject
        {
            get
            {
                return ResourceManager.GetString("NoExecutorExceptionTaskSubject", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No executor handler type.
        /// </summary>
        public static string NoExecutorHandlerType
        {
            get
            {
                return ResourceManager.GetString("NoExecutorHandlerType", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No exit exception: {0}.
        /// </summary>
        public static string NoExitException
        {
            get
            {
                return ResourceManager.GetString("NoExitException", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No license for run process exception.
        /// </summary>
        public static string NoLicenseForRunProcessException
        {
            get
            {
                return ResourceManager.GetString("NoLicenseForRunProcessException", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No link path exception: {0}, {1}.
        /// </summary>
        public static string NoLinkPathExceptionFormat
        {
            get
            {
                return ResourceManager.GetString("NoLinkPathExceptionFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No list object link exception: {0}, {1}, {2}.
        /// </summary>
        public static string NoListObjectLinkException
        {
            get
            {
                return ResourceManager.GetString("NoListObjectLinkException", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No list object list exception: {0}, {1}, {2}.
        /// </summary>
        public static string NoListObjectListException
        {
            get
            {
                return ResourceManager.GetString("NoListObjectListException", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No solution exception state task body: {0}.
        /// </summary>
        public static string NoSolutionExceptionStateTaskBody
        {
            get
            {
                return ResourceManager.GetString("NoSolutionExceptionStateTaskBody", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No solution exception state task subject: {0}.
        /// </summary>
        public static string NoSolutionExceptionStateTaskSubject
        {
            get
            {
                return ResourceManager.GetString("NoSolutionExceptionStateTaskSubject", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No solution exception task body: {0}.
        /// </summary>
        public static string NoSolutionExceptionTaskBody
        {
            get
            {
                return ResourceManager.GetString("NoSolutionExceptionTaskBody", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No solution exception task subject: {0}.
        /// </summary>
        public static string NoSolutionExceptionTaskSubject
        {
            get
            {
                return ResourceManager.GetString("NoSolutionExceptionTaskSubject", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No solution handler type.
        /// </summary>
        public static string NoSolutionHandlerType
        {
            get
            {
                return ResourceManager.GetString("NoSolutionHandlerType", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No target state exception.
        /// </summary>
        public static string NoTargetStateExceptionText
        {
            get
            {
                return ResourceManager.GetString("NoTargetStateExceptionText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No users in group.
        /// </summary>
        public static string NoUsersInGroup
        {
            get
            {
                return ResourceManager.GetString("NoUsersInGroup", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Normatie document lock state fail.
        /// </summary>
        public static string NormatieDocumentLockStateFailText
        {
            get
            {
                return ResourceManager.GetString("NormatieDocumentLockStateFailText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Not access development common prototype linear business processes error.
        /// </summary>
        public static string NotAccessDevelopmentCommonPrototypeLinearBusinessProcessesError
        {
            get
            {
                return ResourceManager.GetString("NotAccessDevelopmentCommonPrototypeLinearBusinessProcessesError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Not executors exception.
        /// </summary>
        public static string NotExecutorsException
        {
            get
            {
                return ResourceManager.GetString("NotExecutorsException", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Not found related roles.
        /// </summary>
        public static string NotFoundRelatedRolesText
        {
            get
            {
                return ResourceManager.GetString("NotFoundRelatedRolesText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Not found target stage of subprocess exception.
        /// </summary>
        public static string NotFoundTargetStageOfSubprocessException
        {
            get
            {
                return ResourceManager.GetString("NotFoundTargetStageOfSubprocessException", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Null reference object result detail text: {0}.
        /// </summary>
        public static string NullReferenceObjectResultDetailTextFormat
        {
            get
            {
                return ResourceManager.GetString("NullReferenceObjectResultDetailTextFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Number of objects in business process is not equal to one message: {0}, {1}.
        /// </summary>
        public static string NumberOfObjectsInBusinessProcessIsNotEqualToOneMessage
        {
            get
            {
                return ResourceManager.GetString("NumberOfObjectsInBusinessProcessIsNotEqualToOneMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Object.
        /// </summary>
        public static string ObjectCaption
        {
            get
            {
                return ResourceManager.GetString("ObjectCaption", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Object list contains recurring roles error.
        /// </summary>
        public static string ObjectListContainsRecurringRolesError
        {
            get
            {
                return ResourceManager.GetString("ObjectListContainsRecurringRolesError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Object not found: {0}, {1}.
        /// </summary>
        public static string ObjectNotFoundFormat
        {
            get
            {
                return ResourceManager.GetString("ObjectNotFoundFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Object parameter error: {0}, {1}, {2}.
        /// </summary>
        public static string ObjectParameterErrorFormat
        {
            get
            {
                return ResourceManager.GetString("ObjectParameterErrorFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Object parameter.
        /// </summary>
        public static string ObjectParameterText
        {
            get
            {
                return ResourceManager.GetString("ObjectParameterText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Object saving event name.
        /// </summary>
        public static string ObjectSavingEventName
        {
            get
            {
                return ResourceManager.GetString("ObjectSavingEventName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Object selection.
        /// </summary>
        public static string ObjectSelection
        {
            get
            {
                return ResourceManager.GetString("ObjectSelection", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Object selection dialog.
        /// </summary>
        public static string ObjectSelectionDialogText
        {
            get
            {
                return ResourceManager.GetString("ObjectSelectionDialogText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Object type.
        /// </summary>
        public static string ObjectType
        {
            get
            {
                return ResourceManager.GetString("ObjectType", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Objects.
        /// </summary>
        public static string ObjectsText
        {
            get
            {
                return ResourceManager.GetString("ObjectsText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to On.
        /// </summary>
        public static string OnText
        {
            get
            {
                return ResourceManager.GetString("OnText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to One of administrators.
        /// </summary>
        public static string OneOfAdministratorsText
        {
            get
            {
                return ResourceManager.GetString("OneOfAdministratorsText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to One of executors.
        /// </summary>
        public static string OneOfExecutorsText
        {
            get
            {
                return ResourceManager.GetString("OneOfExecutorsText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to One of normative documents.
        /// </summary>
        public static string OneOfNormativeDocumentsTexts
        {
            get
            {
                return ResourceManager.GetString("OneOfNormativeDocumentsTexts", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to One of recipients.
        /// </summary>
        public static string OneOfRecipientsText
        {
            get
            {
                return ResourceManager.GetString("OneOfRecipientsText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to One of users.
        /// </summary>
        public static string OneOfUsersText
        {
            get
            {
                return ResourceManager.GetString("OneOfUsersText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Out branches count rule detail text: {0}, {1}.
        /// </summary>
        public static string OutBranchesCountRuleDetailTextFormat
        {
            get
            {
                return ResourceManager.GetString("OutBranchesCountRuleDetailTextFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Parameter.
        /// </summary>
        public static string ParameterText
        {
            get
            {
                return ResourceManager.GetString("ParameterText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Parametrization object comment.
        /// </summary>
        public static string ParametrizationObjectComment
        {
            get
            {
                return ResourceManager.GetString("ParametrizationObjectComment", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Parent active action.
        /// </summary>
        public static string ParentActiveAction
        {
            get
            {
                return ResourceManager.GetString("ParentActiveAction", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Parent procedure.
        /// </summary>
        public static string ParentProcedureText
        {
            get
            {
                return ResourceManager.GetString("ParentProcedureText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Parent process.
        /// </summary>
        public static string ParentProcess
        {
            get
            {
                return ResourceManager.GetString("ParentProcess", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Pause process event name.
        /// </summary>
        public static string PauseProcessEventName
        {
            get
            {
                return ResourceManager.GetString("PauseProcessEventName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Plain duration exception body: {0}, {1}.
        /// </summary>
        public static string PlainDurationExceptionBody
        {
            get
            {
                return ResourceManager.GetString("PlainDurationExceptionBody", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Plain duration exception body default: {0}.
        /// </summary>
        public static string PlainDurationExceptionBodyDefault
        {
            get
            {
                return ResourceManager.GetString("PlainDurationExceptionBodyDefault", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Plain duration exception subject: {0}.
        /// </summary>
        public static string PlainDurationExceptionSubject
        {
            get
            {
                return ResourceManager.GetString("PlainDurationExceptionSubject", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Procedure failure rule result detail name: {0}.
        /// </summary>
        public static string ProcedureFailureRuleResultDetailNameFormat
        {
            get
            {
                return ResourceManager.GetString("ProcedureFailureRuleResultDetailNameFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Procedure global duration exception mail body: {0}, {1}.
        /// </summary>
        public static string ProcedureGlobalDurationExceptionMailBody
        {
            get
            {
                return ResourceManager.GetString("ProcedureGlobalDurationExceptionMailBody", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Procedure global duration exception mail body default: {0}.
        /// </summary>
        public static string ProcedureGlobalDurationExceptionMailBodyDefault
        {
            get
            {
                return ResourceManager.GetString("ProcedureGlobalDurationExceptionMailBodyDefault", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Procedure global duration exception mail subject.
        /// </summary>
        public static string ProcedureGlobalDurationExceptionMailSubject
        {
            get
            {
                return ResourceManager.GetString("ProcedureGlobalDurationExceptionMailSubject", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Procedure no exception result detail.
        /// </summary>
        public static string ProcedureNoExceptionResultDetailText
        {
            get
            {
                return ResourceManager.GetString("ProcedureNoExceptionResultDetailText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Procedure no state result detail text: {0}.
        /// </summary>
        public static string ProcedureNoStateResultDetailTextFormat
        {
            get
            {
                return ResourceManager.GetString("ProcedureNoStateResultDetailTextFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Procedure.
        /// </summary>
        public static string ProcedureText
        {
            get
            {
                return ResourceManager.GetString("ProcedureText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Procedure variables: {0}, {1}.
        /// </summary>
        public static string ProcedureVariablesText
        {
            get
            {
                return ResourceManager.GetString("ProcedureVariablesText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Procedure warning rule result detail name.
        /// </summary>
        public static string ProcedureWarningRuleResultDetailNameFormat
        {
            get
            {
                return ResourceManager.GetString("ProcedureWarningRuleResultDetailNameFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Process action.
        /// </summary>
        public static string ProcessActionText
        {
            get
            {
                return ResourceManager.GetString("ProcessActionText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Process cannot be run.
        /// </summary>
        public static string ProcessCannotBeRun
        {
            get
            {
                return ResourceManager.GetString("ProcessCannotBeRun", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Process initiation object comment.
        /// </summary>
        public static string ProcessInitiationObjectComment
        {
            get
            {
                return ResourceManager.GetString("ProcessInitiationObjectComment", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Process must be specified set of roles.
        /// </summary>
        public static string ProcessMustBeSpecifiedSetOfRolesText
        {
            get
            {
                return ResourceManager.GetString("ProcessMustBeSpecifiedSetOfRolesText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Process name.
        /// </summary>
        public static string ProcessNameText
        {
            get
            {
                return ResourceManager.GetString("ProcessNameText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Process not found: {0}.
        /// </summary>
        public static string ProcessNotFoundFormat
        {
            get
            {
                return ResourceManager.GetString("ProcessNotFoundFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Process predefined executors detail text: {0}, {1}.
        /// </summary>
        public static string ProcessPredefinedExecutorsDetailTextFormat
        {
            get
            {
                return ResourceManager.GetString("ProcessPredefinedExecutorsDetailTextFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Process reference object_status types_completed.
        /// </summary>
        public static string ProcessReferenceObject_StatusTypes_Completed
        {
            get
            {
                return ResourceManager.GetString("ProcessReferenceObject_StatusTypes_Completed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Process reference object_status types_errored.
        /// </summary>
        public static string ProcessReferenceObject_StatusTypes_Errored
        {
            get
            {
                return ResourceManager.GetString("ProcessReferenceObject_StatusTypes_Errored", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Process reference object_status types_paused.
        /// </summary>
        public static string ProcessReferenceObject_StatusTypes_Paused
        {
            get
            {
                return ResourceManager.GetString("ProcessReferenceObject_StatusTypes_Paused", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Process reference object_status types_run.
        /// </summary>
        public static string ProcessReferenceObject_StatusTypes_Run
        {
            get
            {
                return ResourceManager.GetString("ProcessReferenceObject_StatusTypes_Run", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Process reference object_status types_running.
        /// </summary>
        public static string ProcessReferenceObject_StatusTypes_Running
        {
            get
            {
                return ResourceManager.GetString("ProcessReferenceObject_StatusTypes_Running", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Process reference object_status types_terminated.
        /// </summary>
        public static string ProcessReferenceObject_StatusTypes_Terminated
        {
            get
            {
                return ResourceManager.GetString("ProcessReferenceObject_StatusTypes_Terminated", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Process reference object_status types_terminating.
        /// </summary>
        public static string ProcessReferenceObject_StatusTypes_Terminating
        {
            get
            {
                return ResourceManager.GetString("ProcessReferenceObject_StatusTypes_Terminating", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Process.
        /// </summary>
        public static string ProcessText
        {
            get
            {
                return ResourceManager.GetString("ProcessText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Processes category name.
        /// </summary>
        public static string ProcessesCategoryNameText
        {
            get
            {
                return ResourceManager.GetString("ProcessesCategoryNameText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The routing table of the process gives no state to begin with.
        /// </summary>
        public static string RunProcessTaskAction_RoutingTable_Error
        {
            get
            {
                return ResourceManager.GetString("RunProcessTaskAction_RoutingTable_Error", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Run of a business process.
        /// </summary>
        public static string RunOfBusinessProcessText
        {
            get
            {
                return ResourceManager.GetString("RunOfBusinessProcessText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The process is already running.
        /// </summary>
        public static string ProcessIsAlreadyRunningException
        {
            get
            {
                return ResourceManager.GetString("ProcessIsAlreadyRunningException", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The state has no parameters or stages set to change.
        /// </summary>
        public static string InvalidParametersExceptionMessage
        {
            get
            {
                return ResourceManager.GetString("InvalidParametersExceptionMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to An error occurred while an error of the process was being handled.
        /// </summary>
        public static string InvalidTrappingExceptionMessage
        {
            get
            {
                return ResourceManager.GetString("InvalidTrappingExceptionMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The context of type {0} is not the one the handler is written for.
        /// </summary>
        public static string InvalidContextTypeFormat
        {
            get
            {
                return ResourceManager.GetString("InvalidContextTypeFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The context has no object for the handler.
        /// </summary>
        public static string InvalidContextObjectExceptionMessage
        {
            get
            {
                return ResourceManager.GetString("InvalidContextObjectExceptionMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The object {0} is not of the class {1} the handler is written for.
        /// </summary>
        public static string InvalidReferenceObjectTypeFormat
        {
            get
            {
                return ResourceManager.GetString("InvalidReferenceObjectTypeFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The context has no process data for the handler.
        /// </summary>
        public static string InvalidContextDataExceptionMessage
        {
            get
            {
                return ResourceManager.GetString("InvalidContextDataExceptionMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The process data of the context is not of the type {0} the handler is written for.
        /// </summary>
        public static string InvalidContextDataTypeExceptionFormat
        {
            get
            {
                return ResourceManager.GetString("InvalidContextDataTypeExceptionFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Start of a business process.
        /// </summary>
        public static string WorkflowStarterName
        {
            get
            {
                return ResourceManager.GetString("WorkflowStarterName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Pause and resumption of business processes.
        /// </summary>
        public static string WorkflowStateManagerName
        {
            get
            {
                return ResourceManager.GetString("WorkflowStateManagerName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Processes event handlers provider name.
        /// </summary>
        public static string ProcessesEventHandlersProviderName
        {
            get
            {
                return ResourceManager.GetString("ProcessesEventHandlersProviderName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Raise event stage of business process.
        /// </summary>
        public static string RaiseEventStageOfBusinessProcessText
        {
            get
            {
                return ResourceManager.GetString("RaiseEventStageOfBusinessProcessText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Raise event time.
        /// </summary>
        public static string RaiseEventTimeText
        {
            get
            {
                return ResourceManager.GetString("RaiseEventTimeText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Reference.
        /// </summary>
        public static string Reference
        {
            get
            {
                return ResourceManager.GetString("Reference", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Reference object.
        /// </summary>
        public static string ReferenceObject
        {
            get
            {
                return ResourceManager.GetString("ReferenceObject", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Reference object rule result name: {0}, {1}.
        /// </summary>
        public static string ReferenceObjectRuleResultName
        {
            get
            {
                return ResourceManager.GetString("ReferenceObjectRuleResultName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Reference object state fail.
        /// </summary>
        public static string ReferenceObjectStateFail
        {
            get
            {
                return ResourceManager.GetString("ReferenceObjectStateFail", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Registration executor stage of business process.
        /// </summary>
        public static string RegistrationExecutorStageOfBusinessProcessText
        {
            get
            {
                return ResourceManager.GetString("RegistrationExecutorStageOfBusinessProcessText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Registration objects of business process.
        /// </summary>
        public static string RegistrationObjectsOfBusinessProcessText
        {
            get
            {
                return ResourceManager.GetString("RegistrationObjectsOfBusinessProcessText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Replan event.
        /// </summary>
        public static string ReplanEvent
        {
            get
            {
                return ResourceManager.GetString("ReplanEvent", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Result.
        /// </summary>
        public static string ResultText
        {
            get
            {
                return ResourceManager.GetString("ResultText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Resume process event name.
        /// </summary>
        public static string ResumeProcessEventName
        {
            get
            {
                return ResourceManager.GetString("ResumeProcessEventName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Resumption of business process.
        /// </summary>
        public static string ResumptionOfBusinessProcessText
        {
            get
            {
                return ResourceManager.GetString("ResumptionOfBusinessProcessText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Role of kit.
        /// </summary>
        public static string RoleOfKitText
        {
            get
            {
                return ResourceManager.GetString("RoleOfKitText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Rules_Exception handling rule_comment.
        /// </summary>
        public static string Rules_ExceptionHandlingRule_Comment
        {
            get
            {
                return ResourceManager.GetString("Rules_ExceptionHandlingRule_Comment", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Rules_Exception handling rule_name.
        /// </summary>
        public static string Rules_ExceptionHandlingRule_Name
        {
            get
            {
                return ResourceManager.GetString("Rules_ExceptionHandlingRule_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Rules_Objects state rule_comment.
        /// </summary>
        public static string Rules_ObjectsStateRule_Comment
        {
            get
            {
                return ResourceManager.GetString("Rules_ObjectsStateRule_Comment", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Rules_Objects state rule_name.
        /// </summary>
        public static string Rules_ObjectsStateRule_Name
        {
            get
            {
                return ResourceManager.GetString("Rules_ObjectsStateRule_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Rules_Predefined executors existence rule_comment.
        /// </summary>
        public static string Rules_PredefinedExecutorsExistenceRule_Comment
        {
            get
            {
                return ResourceManager.GetString("Rules_PredefinedExecutorsExistenceRule_Comment", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Rules_Predefined executors existence rule_name.
        /// </summary>
        public static string Rules_PredefinedExecutorsExistenceRule_Name
        {
            get
            {
                return ResourceManager.GetString("Rules_PredefinedExecutorsExistenceRule_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Rules_Procedure any works rule_comment.
        /// </summary>
        public static string Rules_ProcedureAnyWorksRule_Comment
        {
            get
            {
                return ResourceManager.GetString("Rules_ProcedureAnyWorksRule_Comment", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Rules_Procedure any works rule_name.
        /// </summary>
        public static string Rules_ProcedureAnyWorksRule_Name
        {
            get
            {
                return ResourceManager.GetString("Rules_ProcedureAnyWorksRule_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Rules_Procedure event handler rule_comment.
        /// </summary>
        public static string Rules_ProcedureEventHandlerRule_Comment
        {
            get
            {
                return ResourceManager.GetString("Rules_ProcedureEventHandlerRule_Comment", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Rules_Procedure event handler rule_name.
        /// </summary>
        public static string Rules_ProcedureEventHandlerRule_Name
        {
            get
            {
                return ResourceManager.GetString("Rules_ProcedureEventHandlerRule_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Rules_Procedure state rule_comment.
        /// </summary>
        public static string Rules_ProcedureStateRule_Comment
        {
            get
            {
                return ResourceManager.GetString("Rules_ProcedureStateRule_Comment", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Rules_Procedure state rule_name.
        /// </summary>
        public static string Rules_ProcedureStateRule_Name
        {
            get
            {
                return ResourceManager.GetString("Rules_ProcedureStateRule_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Rules_Procedure states parameters rule_comment.
        /// </summary>
        public static string Rules_ProcedureStatesParametersRule_Comment
        {
            get
            {
                return ResourceManager.GetString("Rules_ProcedureStatesParametersRule_Comment", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Rules_Procedure states parameters rule_name.
        /// </summary>
        public static string Rules_ProcedureStatesParametersRule_Name
        {
            get
            {
                return ResourceManager.GetString("Rules_ProcedureStatesParametersRule_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Rules_Procedure structure rule_comment.
        /// </summary>
        public static string Rules_ProcedureStructureRule_Comment
        {
            get
            {
                return ResourceManager.GetString("Rules_ProcedureStructureRule_Comment", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Rules_Procedure structure rule_name.
        /// </summary>
        public static string Rules_ProcedureStructureRule_Name
        {
            get
            {
                return ResourceManager.GetString("Rules_ProcedureStructureRule_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Rules_Routing table structure rule_comment.
        /// </summary>
        public static string Rules_RoutingTableStructureRule_Comment
        {
            get
            {
                return ResourceManager.GetString("Rules_RoutingTableStructureRule_Comment", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Rules_Routing table structure rule_empty table fail.
        /// </summary>
        public static string Rules_RoutingTableStructureRule_EmptyTableFail
        {
            get
            {
                return ResourceManager.GetString("Rules_RoutingTableStructureRule_EmptyTableFail", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Rules_Routing table structure rule_entry point type fail_: {0}, {1}.
        /// </summary>
        public static string Rules_RoutingTableStructureRule_EntryPointTypeFail_Format
        {
            get
            {
                return ResourceManager.GetString("Rules_RoutingTableStructureRule_EntryPointTypeFail_Format", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Rules_Routing table structure rule_name.
        /// </summary>
        public static string Rules_RoutingTableStructureRule_Name
        {
            get
            {
                return ResourceManager.GetString("Rules_RoutingTableStructureRule_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Rules_Rule_Context object type fail.
        /// </summary>
        public static string Rules_Rule_ContextObjectTypeFail
        {
            get
            {
                return ResourceManager.GetString("Rules_Rule_ContextObjectTypeFail", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Rules_Used executors existence rule_comment.
        /// </summary>
        public static string Rules_UsedExecutorsExistenceRule_Comment
        {
            get
            {
                return ResourceManager.GetString("Rules_UsedExecutorsExistenceRule_Comment", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Rules_Used executors existence rule_name.
        /// </summary>
        public static string Rules_UsedExecutorsExistenceRule_Name
        {
            get
            {
                return ResourceManager.GetString("Rules_UsedExecutorsExistenceRule_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Rules_Used executors existence rule_no executor fail_: {0}.
        /// </summary>
        public static string Rules_UsedExecutorsExistenceRule_NoExecutorFail_Format
        {
            get
            {
                return ResourceManager.GetString("Rules_UsedExecutorsExistenceRule_NoExecutorFail_Format", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Rules_Variable settings rule_comment.
        /// </summary>
        public static string Rules_VariableSettingsRule_Comment
        {
            get
            {
                return ResourceManager.GetString("Rules_VariableSettingsRule_Comment", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Rules_Variable settings rule_name.
        /// </summary>
        public static string Rules_VariableSettingsRule_Name
        {
            get
            {
                return ResourceManager.GetString("Rules_VariableSettingsRule_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Run linear business process.
        /// </summary>
        public static string RunLinearBusinessProcessText
        {
            get
            {
                return ResourceManager.GetString("RunLinearBusinessProcessText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Run linear subrocess.
        /// </summary>
        public static string RunLinearSubrocessText
        {
            get
            {
                return ResourceManager.GetString("RunLinearSubrocessText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Run process action default name.
        /// </summary>
        public static string RunProcessActionDefaultName
        {
            get
            {
                return ResourceManager.GetString("RunProcessActionDefaultName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Self linking exception: {0}.
        /// </summary>
        public static string SelfLinkingException
        {
            get
            {
                return ResourceManager.GetString("SelfLinkingException", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sent.
        /// </summary>
        public static string Sent
        {
            get
            {
                return ResourceManager.GetString("Sent", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Set of roles.
        /// </summary>
        public static string SetOfRolesText
        {
            get
            {
                return ResourceManager.GetString("SetOfRolesText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Set signature comment.
        /// </summary>
        public static string SetSignatureComment
        {
            get
            {
                return ResourceManager.GetString("SetSignatureComment", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sign object comment.
        /// </summary>
        public static string SignObjectComment
        {
            get
            {
                return ResourceManager.GetString("SignObjectComment", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Signature type column.
        /// </summary>
        public static string SignatureTypeColumnText
        {
            get
            {
                return ResourceManager.GetString("SignatureTypeColumnText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Solution condition.
        /// </summary>
        public static string SolutionConditionText
        {
            get
            {
                return ResourceManager.GetString("SolutionConditionText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Solution not available.
        /// </summary>
        public static string SolutionNotAvailableText
        {
            get
            {
                return ResourceManager.GetString("SolutionNotAvailableText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Solution.
        /// </summary>
        public static string SolutionText
        {
            get
            {
                return ResourceManager.GetString("SolutionText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Solutions.
        /// </summary>
        public static string SolutionsText
        {
            get
            {
                return ResourceManager.GetString("SolutionsText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Some of roles is not found in associated sets of roles.
        /// </summary>
        public static string SomeOfRolesIsNotFoundInAssociatedSetsOfRolesText
        {
            get
            {
                return ResourceManager.GetString("SomeOfRolesIsNotFoundInAssociatedSetsOfRolesText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Some parameters of interest procedures refer to missing set of roles.
        /// </summary>
        public static string SomeParametersOfInterestProceduresReferToMissingSetOfRolesText
        {
            get
            {
                return ResourceManager.GetString("SomeParametersOfInterestProceduresReferToMissingSetOfRolesText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Some rules to run business process is not performed message.
        /// </summary>
        public static string SomeRulesToRunBusinessProcessIsNotPerformedMessage
        {
            get
            {
                return ResourceManager.GetString("SomeRulesToRunBusinessProcessIsNotPerformedMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Splitter object comment.
        /// </summary>
        public static string SplitterObjectComment
        {
            get
            {
                return ResourceManager.GetString("SplitterObjectComment", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Stage.
        /// </summary>
        public static string Stage
        {
            get
            {
                return ResourceManager.GetString("Stage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Stage changing object comment.
        /// </summary>
        public static string StageChangingObjectComment
        {
            get
            {
                return ResourceManager.GetString("StageChangingObjectComment", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Stage has no incoming transitions exception.
        /// </summary>
        public static string StageHasNoIncomingTransitionsException
        {
            get
            {
                return ResourceManager.GetString("StageHasNoIncomingTransitionsException", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Standby object comment.
        /// </summary>
        public static string StandbyObjectComment
        {
            get
            {
                return ResourceManager.GetString("StandbyObjectComment", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Start process event name.
        /// </summary>
        public static string StartProcessEventName
        {
            get
            {
                return ResourceManager.GetString("StartProcessEventName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Start process wizard event name.
        /// </summary>
        public static string StartProcessWizardEventName
        {
            get
            {
                return ResourceManager.GetString("StartProcessWizardEventName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Start time.
        /// </summary>
        public static string StartTime
        {
            get
            {
                return ResourceManager.GetString("StartTime", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to State action default name.
        /// </summary>
        public static string StateActionDefaultName
        {
            get
            {
                return ResourceManager.GetString("StateActionDefaultName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to State executor.
        /// </summary>
        public static string StateExecutorText
        {
            get
            {
                return ResourceManager.GetString("StateExecutorText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to State executors.
        /// </summary>
        public static string StateExecutorsText
        {
            get
            {
                return ResourceManager.GetString("StateExecutorsText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to State failure rule detail name: {0}, {1}.
        /// </summary>
        public static string StateFailureRuleDetailNameFormat
        {
            get
            {
                return ResourceManager.GetString("StateFailureRuleDetailNameFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to State global duration exception mail body: {0}, {1}.
        /// </summary>
        public static string StateGlobalDurationExceptionMailBody
        {
            get
            {
                return ResourceManager.GetString("StateGlobalDurationExceptionMailBody", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to State global duration exception mail body default: {0}.
        /// </summary>
        public static string StateGlobalDurationExceptionMailBodyDefault
        {
            get
            {
                return ResourceManager.GetString("StateGlobalDurationExceptionMailBodyDefault", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to State global duration exception mail subject.
        /// </summary>
        public static string StateGlobalDurationExceptionMailSubject
        {
            get
            {
                return ResourceManager.GetString("StateGlobalDurationExceptionMailSubject", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to State handler registration exception.
        /// </summary>
        public static string StateHandlerRegistrationException
        {
            get
            {
                return ResourceManager.GetString("StateHandlerRegistrationException", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to State is completed: {0}.
        /// </summary>
        public static string StateIsCompletedFormat
        {
            get
            {
                return ResourceManager.GetString("StateIsCompletedFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to State no used exception.
        /// </summary>
        public static string StateNoUsedException
        {
            get
            {
                return ResourceManager.GetString("StateNoUsedException", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to State not contains branch: {0}.
        /// </summary>
        public static string StateNotContainsBranchFormat
        {
            get
            {
                return ResourceManager.GetString("StateNotContainsBranchFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to State.
        /// </summary>
        public static string StateText
        {
            get
            {
                return ResourceManager.GetString("StateText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to States no used exception.
        /// </summary>
        public static string StatesNoUsedException
        {
            get
            {
                return ResourceManager.GetString("StatesNoUsedException", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Subject.
        /// </summary>
        public static string Subject
        {
            get
            {
                return ResourceManager.GetString("Subject", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Summator object comment.
        /// </summary>
        public static string SummatorObjectComment
        {
            get
            {
                return ResourceManager.GetString("SummatorObjectComment", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Suspended task status.
        /// </summary>
        public static string SuspendedTaskStatusText
        {
            get
            {
                return ResourceManager.GetString("SuspendedTaskStatusText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Suspension of business process.
        /// </summary>
        public static string SuspensionOfBusinessProcessText
        {
            get
            {
                return ResourceManager.GetString("SuspensionOfBusinessProcessText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to System failure rule deatail name.
        /// </summary>
        public static string SystemFailureRuleDeatailName
        {
            get
            {
                return ResourceManager.GetString("SystemFailureRuleDeatailName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Systems.
        /// </summary>
        public static string Systems
        {
            get
            {
                return ResourceManager.GetString("Systems", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Target state.
        /// </summary>
        public static string TargetStateText
        {
            get
            {
                return ResourceManager.GetString("TargetStateText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Task cancellation time.
        /// </summary>
        public static string TaskCancellationTimeText
        {
            get
            {
                return ResourceManager.GetString("TaskCancellationTimeText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Task column name.
        /// </summary>
        public static string TaskColumnName
        {
            get
            {
                return ResourceManager.GetString("TaskColumnName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Task count.
        /// </summary>
        public static string TaskCount
        {
            get
            {
                return ResourceManager.GetString("TaskCount", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Task is not send.
        /// </summary>
        public static string TaskIsNotSendText
        {
            get
            {
                return ResourceManager.GetString("TaskIsNotSendText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Term filter.
        /// </summary>
        public static string TermFilterText
        {
            get
            {
                return ResourceManager.GetString("TermFilterText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Terminate process event name.
        /// </summary>
        public static string TerminateProcessEventName
        {
            get
            {
                return ResourceManager.GetString("TerminateProcessEventName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Test sets of roles.
        /// </summary>
        public static string TestSetsOfRolesText
        {
            get
            {
                return ResourceManager.GetString("TestSetsOfRolesText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Thread count.
        /// </summary>
        public static string ThreadCount
        {
            get
            {
                return ResourceManager.GetString("ThreadCount", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Thread id.
        /// </summary>
        public static string ThreadId
        {
            get
            {
                return ResourceManager.GetString("ThreadId", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Toolbar icon error.
        /// </summary>
        public static string ToolbarIconError
        {
            get
            {
                return ResourceManager.GetString("ToolbarIconError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Tracking object comment.
        /// </summary>
        public static string TrackingObjectComment
        {
            get
            {
                return ResourceManager.GetString("TrackingObjectComment", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Transition reference order error.
        /// </summary>
        public static string TransitionReferenceOrderError
        {
            get
            {
                return ResourceManager.GetString("TransitionReferenceOrderError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Transition.
        /// </summary>
        public static string TransitionText
        {
            get
            {
                return ResourceManager.GetString("TransitionText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Trigger tasks of business processes.
        /// </summary>
        public static string TriggerTasksOfBusinessProcessesText
        {
            get
            {
                return ResourceManager.GetString("TriggerTasksOfBusinessProcessesText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unknown status process.
        /// </summary>
        public static string UnknownStatusProcessText
        {
            get
            {
                return ResourceManager.GetString("UnknownStatusProcessText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to User cancelled task.
        /// </summary>
        public static string UserCancelledTaskText
        {
            get
            {
                return ResourceManager.GetString("UserCancelledTaskText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to User decided.
        /// </summary>
        public static string UserDecidedText
        {
            get
            {
                return ResourceManager.GetString("UserDecidedText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to User decided UI.
        /// </summary>
        public static string UserDecidedUIText
        {
            get
            {
                return ResourceManager.GetString("UserDecidedUIText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to User has accepted task.
        /// </summary>
        public static string UserHasAcceptedTaskText
        {
            get
            {
                return ResourceManager.GetString("UserHasAcceptedTaskText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to User has performed action.
        /// </summary>
        public static string UserHasPerformedActionText
        {
            get
            {
                return ResourceManager.GetString("UserHasPerformedActionText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Users.
        /// </summary>
        public static string Users
        {
            get
            {
                return ResourceManager.GetString("Users", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Users.
        /// </summary>
        public static string UsersText
        {
            get
            {
                return ResourceManager.GetString("UsersText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Users were not able to make decision.
        /// </summary>
        public static string UsersWereNotAbleToMakeDecisionText
        {
            get
            {
                return ResourceManager.GetString("UsersWereNotAbleToMakeDecisionText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Value list.
        /// </summary>
        public static string ValueList
        {
            get
            {
                return ResourceManager.GetString("ValueList", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Value.
        /// </summary>
        public static string ValueText
        {
            get
            {
                return ResourceManager.GetString("ValueText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Variable.
        /// </summary>
        public static string Variable
        {
            get
            {
                return ResourceManager.GetString("Variable", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Variable name description error: {0}.
        /// </summary>
        public static string VariableNameDescriptionError
        {
            get
            {
                return ResourceManager.GetString("VariableNameDescriptionError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Variable name error: {0}.
        /// </summary>
        public static string VariableNameError
        {
            get
            {
                return ResourceManager.GetString("VariableNameError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Variable name.
        /// </summary>
        public static string VariableNameText
        {
            get
            {
                return ResourceManager.GetString("VariableNameText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Variable of children procedure: {0}.
        /// </summary>
        public static string VariableOfChildrenProcedureText
        {
            get
            {
                return ResourceManager.GetString("VariableOfChildrenProcedureText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Variable of parent procedure: {0}.
        /// </summary>
        public static string VariableOfParentProcedureText
        {
            get
            {
                return ResourceManager.GetString("VariableOfParentProcedureText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Variable of: {0}.
        /// </summary>
        public static string VariableOfText
        {
            get
            {
                return ResourceManager.GetString("VariableOfText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Variable select.
        /// </summary>
        public static string VariableSelectText
        {
            get
            {
                return ResourceManager.GetString("VariableSelectText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Wait action object comment.
        /// </summary>
        public static string WaitActionObjectComment
        {
            get
            {
                return ResourceManager.GetString("WaitActionObjectComment", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Wait notification object comment.
        /// </summary>
        public static string WaitNotificationObjectComment
        {
            get
            {
                return ResourceManager.GetString("WaitNotificationObjectComment", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Warning.
        /// </summary>
        public static string WarningText
        {
            get
            {
                return ResourceManager.GetString("WarningText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Work object comment.
        /// </summary>
        public static string WorkObjectComment
        {
            get
            {
                return ResourceManager.GetString("WorkObjectComment", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Workflow author activity description.
        /// </summary>
        public static string WorkflowAuthorActivityDescription
        {
            get
            {
                return ResourceManager.GetString("WorkflowAuthorActivityDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Workflow author.
        /// </summary>
        public static string WorkflowAuthorText
        {
            get
            {
                return ResourceManager.GetString("WorkflowAuthorText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Workflow critical exception mailt body: {0}, {1}, {2}.
        /// </summary>
        public static string WorkflowCriticalExceptionMailtBodyFormat
        {
            get
            {
                return ResourceManager.GetString("WorkflowCriticalExceptionMailtBodyFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Wrong type of context.
        /// </summary>
        public static string WrongTypeOfContextText
        {
            get
            {
                return ResourceManager.GetString("WrongTypeOfContextText", resourceCulture);
            }
        }
    }
}
