// Stand-in for System.Activities (see the project file): the workflow types the model's assemblies
// name (as base classes, fields and signatures), each with the kind and base class of the real one,
// so that the model's classes load under Mono and its assembly's types can be listed. They have no
// members and run nothing: no workflow runs here.
using System;
using System.Activities;
using System.ComponentModel;

namespace System.Activities
{
    public abstract class Activity { }

    public abstract class ActivityWithResult : Activity { }

    public abstract class Activity<TResult> : ActivityWithResult { }

    public abstract class CodeActivity : Activity { }

    public abstract class CodeActivity<TResult> : Activity<TResult> { }

    public abstract class NativeActivity : Activity { }

    public abstract class NativeActivity<TResult> : Activity<TResult> { }

    public sealed class DynamicActivity : Activity { }

    public abstract class ActivityDelegate { }

    public sealed class ActivityAction<T> : ActivityDelegate { }

    public sealed class ActivityAction<T1, T2> : ActivityDelegate { }

    public sealed class ActivityFunc<T, TResult> : ActivityDelegate { }

    public class ActivityContext { }

    public class CodeActivityContext : ActivityContext { }

    public class NativeActivityContext : ActivityContext { }

    public sealed class NativeActivityFaultContext : NativeActivityContext { }

    public sealed class ActivityInstance { }

    /// <summary>
    /// The real enum names the states Executing, Closed, Canceled and Faulted; this one declares
    /// none.
    /// </summary>
    public enum ActivityInstanceState { }

    public struct ActivityMetadata { }

    public struct CodeActivityMetadata { }

    public struct NativeActivityMetadata { }

    /// <summary>
    /// Unlike the real enum, with its In, Out and InOut, this one has no members.
    /// </summary>
    public enum ArgumentDirection { }

    public abstract class Argument { }

    public abstract class InArgument : Argument { }

    public sealed class InArgument<T> : InArgument { }

    public abstract class OutArgument : Argument { }

    public sealed class OutArgument<T> : OutArgument { }

    public abstract class InOutArgument : Argument { }

    public sealed class InOutArgument<T> : InOutArgument { }

    public abstract class LocationReference { }

    public abstract class LocationReferenceEnvironment { }

    public sealed class RuntimeArgument : LocationReference { }

    public abstract class DelegateArgument : LocationReference { }

    public abstract class DelegateInArgument : DelegateArgument { }

    public sealed class DelegateInArgument<T> : DelegateInArgument { }

    public abstract class Variable : LocationReference { }

    public sealed class Variable<T> : Variable { }

    public delegate void CompletionCallback(NativeActivityContext context, ActivityInstance completedInstance);

    public delegate void CompletionCallback<TResult>(NativeActivityContext context, ActivityInstance completedInstance, TResult result);

    public delegate void FaultCallback(NativeActivityFaultContext faultContext, Exception propagatedException, ActivityInstance propagatedFrom);

    public enum UnhandledExceptionAction { }

    public class ValidationException : SystemException { }

    public abstract class Location { }

    public class Location<T> : Location { }

    public sealed class WorkflowApplication { }

    /// <summary>
    /// The real WorkflowInvoker runs an activity through Invoke; this one has no members, so it
    /// runs nothing.
    /// </summary>
    public sealed class WorkflowInvoker { }

    public sealed class WorkflowDataContext : CustomTypeDescriptor { }

    public class WorkflowApplicationException : Exception { }

    public class WorkflowApplicationAbortedException : WorkflowApplicationException { }

    public class WorkflowApplicationEventArgs : EventArgs { }

    public class WorkflowApplicationAbortedEventArgs : WorkflowApplicationEventArgs { }

    public class WorkflowApplicationCompletedEventArgs : WorkflowApplicationEventArgs { }

    public class WorkflowApplicationUnhandledExceptionEventArgs : WorkflowApplicationEventArgs { }

    /// <summary>
    /// The real class also gives the Outputs of the finished invocation; here only the
    /// AsyncCompletedEventArgs members exist, and the private constructor lets no code outside the
    /// class make one.
    /// </summary>
    public class InvokeCompletedEventArgs : AsyncCompletedEventArgs
    {
        private InvokeCompletedEventArgs()
            : base(null, false, null)
        {
        }
    }
}

namespace System.Activities.Expressions
{
    public sealed class Literal<T> : CodeActivity<T> { }
}

namespace System.Activities.ExpressionParser
{
    public class SourceExpressionException : Exception { }
}

namespace System.Activities.Hosting
{
    public class WorkflowInstanceExtensionManager { }
}

namespace System.Activities.Validation
{
    public static class ActivityValidationServices { }

    public sealed class AssertValidation : NativeActivity { }

    public abstract class Constraint : NativeActivity { }

    public sealed class Constraint<T> : Constraint { }

    public sealed class ValidationContext { }

    public class ValidationError { }

    public class ValidationResults { }

    public class ValidationSettings { }
}

namespace System.Activities.XamlIntegration
{
    public static class ActivityXamlServices { }
}

namespace Microsoft.VisualBasic.Activities
{
    public static class VisualBasic { }

    public static class VisualBasicDesignerHelper { }

    public class VisualBasicImportReference { }

    public class VisualBasicSettings { }

    public sealed class VisualBasicValue<TResult> : CodeActivity<TResult> { }

    public sealed class VisualBasicReference<TResult> : CodeActivity<Location<TResult>> { }
}
