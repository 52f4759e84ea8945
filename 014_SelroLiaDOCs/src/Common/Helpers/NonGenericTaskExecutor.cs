using System.Threading.Tasks;

namespace SelroLia.DOCs.Common.Helpers
{
	/// <summary>
	/// Gives the result of a value that may be a task of an unknown result type: a task is waited
	/// for and its result (null for a task without one) is returned; any other value is returned as
	/// it is.
	/// </summary>
	public static class NonGenericTaskExecutor
	{
		public static object Run(object value)
		{
			if (value is not Task task)
				return value;

			task.GetAwaiter().GetResult();
			return GetResult(task);
		}

		public static async Task<object> RunAsync(object value)
		{
			if (value is not Task task)
				return value;

			await task.ConfigureAwait(false);
			return GetResult(task);
		}

		private static object GetResult(Task task)
		{
			var type = task.GetType();

			// Task<T> has a Result property; a plain Task (or the runtime's void task of an async
			// method) has none, or a Result of the internal VoidTaskResult type.
			var property = type.IsGenericType ? type.GetProperty(nameof(Task<object>.Result)) : null;
			if (property == null || property.PropertyType.FullName == "System.Threading.Tasks.VoidTaskResult")
				return null;

			return property.GetValue(task);
		}
	}
}
