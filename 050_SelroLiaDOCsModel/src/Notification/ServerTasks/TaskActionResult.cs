/*
 * Immutable outcome of a task action: a success flag and optional text, shown by ToString as
 * "Success: True Result: ...".
 */
namespace SelroLia.DOCs.Model.Notification.ServerTasks
{
	public sealed class TaskActionResult
	{
		public TaskActionResult(string result, bool success)
		{
			Result = result;
			Success = success;
		}

		public string Result { get; }

		public bool Success { get; }

		public override string ToString()
		{
			return $"Success: {Success} Result: {Result}";
		}
	}
}
