/*
 * Writes one console line per completed call with operation name, part, duration and parameters,
 * and a second line with the exception when the call failed. One shared instance is reached
 * through Instance.
 */
using System;
using System.Text;

using JetBrains.Annotations;

using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.RPC.Client
{
	[PublicAPI]
	public sealed class ConsoleCallHandlerLogger : CallHandlerLogger
	{
		public static CallHandlerLogger Instance { get; } = new ConsoleCallHandlerLogger();

		private ConsoleCallHandlerLogger()
		{
		}

		public override void OnComplete(LogData log)
		{
			double duration = log.Duration.TotalMilliseconds;

			// Durations of 1 ms or more are rounded to whole milliseconds, e.g. 12.6 prints 13,
			// while 0.37 prints unrounded.
			if (duration >= 1)
			{
				duration = Math.Round(duration);
			}

			StringBuilder sb = new StringBuilder("Call ").Append(log.Context.GetOperationName());

			// Initiate calls are tagged as such. For other modes a part label appears only when
			// Part is above 0: "response N" for Response, "request N" otherwise.
			if (log.Context.Mode == ClientCallMode.Initiate)
			{
				sb.Append(" initiate");
			}
			else if (log.Context.Part > 0)
			{
				sb.Append(log.Context.Mode == ClientCallMode.Response ? " response " : " request ").Append(log.Context.Part);
			}

			sb.Append(": ").Append(duration).Append(" ms");

			// Parameters print comma-separated in parentheses, e.g. "(a, b)"; an empty array adds
			// nothing.
			if (log.Parameters.Length > 0)
			{
				sb.Append(" (").Append(log.Parameters[0]);

				for (int i = 1; i < log.Parameters.Length; i++)
				{
					sb.Append(", ").Append(log.Parameters[i]);
				}

				sb.Append(')');
			}

			Console.WriteLine(sb.ToString());

			if (log.Exception != null)
			{
				Console.WriteLine("Exception: " + ExceptionHelper.ExceptionToString(log.Exception));
			}
		}
	}
}
