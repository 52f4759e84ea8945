/*
 * Runs a request delegate again while the retry handler reports a deadlock it can still absorb.
 * With no handler, or on any other error, the exception is rethrown unchanged.
 */
using System;
using SelroLia.DOCs.ServerResources;

namespace SelroLia.DOCs.Database
{
	/// <summary>
	/// Defines a server request to the database.
	/// </summary>
	public static class ServerRequest
	{
		public static TResult Execute<TResult>(Func<TResult> request, RequestHandler handler = null)
		{
			var setting = RequestHandler.GetSettings(handler);
			while (true)
			{
				try
				{
					return request();
				}
				catch (Exception ex)
				{
					if (setting != null)
					{
						if (setting.Handle(ex, out bool isDeadlock))
						{
							continue;
						}

						// The retries for a deadlock are used up here, so the original exception
						// is wrapped with the attempt count, floored at 1 as in
						// RequestHandlerSettings.
						if (isDeadlock)
						{
							throw new InvalidOperationException(string.Format(Strings.Texts.RetryExecuteError, Math.Max(handler.MaxAttemps, 1)), ex);
						}
					}

					throw;
				}
			}
		}
	}
}
