// Stand-in for System.Activities (see the project file): the activity base classes, so that the
// model's classes that derive from them (its flowchart and process activities) and its flowchart
// macro manager, whose root activity field is an Activity, load under Mono. They run nothing.
namespace System.Activities
{
    public abstract class Activity
    {
    }

    public abstract class Activity<TResult> : Activity
    {
    }

    public abstract class CodeActivity : Activity
    {
    }

    public abstract class CodeActivity<TResult> : Activity<TResult>
    {
    }

    public abstract class NativeActivity : Activity
    {
    }

    public abstract class NativeActivity<TResult> : Activity<TResult>
    {
    }
}
