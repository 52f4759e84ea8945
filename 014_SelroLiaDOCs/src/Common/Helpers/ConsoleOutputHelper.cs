using System;
using System.Collections.Generic;
using System.Reflection;

namespace SelroLia.DOCs.Common.Helpers
{
	/// <summary>
	/// Coloured console output of the console tools. Every write is serialized with one console
	/// lock, so output of parallel work does not interleave; in silent mode only errors are written.
	/// </summary>
	public abstract class ConsoleOutputHelper
	{
		protected static readonly object _lockConsoleMethodsSync = new object();

		public virtual bool SilentMode { get; set; }

		/// <summary>
		/// Console width in characters; 80 when there is no console buffer (output redirected).
		/// </summary>
		public virtual int BufferWidth
		{
			get
			{
				try
				{
					return Console.BufferWidth > 0 ? Console.BufferWidth : 80;
				}
				catch (Exception)
				{
					return 80;
				}
			}
		}

		public virtual int CursorTop
		{
			get => Console.CursorTop;
			set => Console.CursorTop = Math.Max(0, value);
		}

		public virtual int CursorLeft
		{
			get => Console.CursorLeft;
			set => Console.CursorLeft = Math.Max(0, value);
		}

		/// <summary>
		/// Prints what the tool offers as arguments; with closeApp the tool then ends.
		/// </summary>
		public abstract void WriteArgumentsInfo(bool closeApp);

		/// <summary>
		/// Tool name (the entry assembly's name when none is given) and version.
		/// </summary>
		public virtual void WriteAboutInfo(string consoleAppName = "")
		{
			var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
			var name = string.IsNullOrEmpty(consoleAppName) ? assembly.GetName().Name : consoleAppName;

			WriteLn(name, ConsoleColor.White);
			WriteLn($"Версия {assembly.GetName().Version}", ConsoleColor.Gray);
			WriteLine();
		}

		/// <summary>
		/// The configuration file and the switches the tool was started with.
		/// </summary>
		public virtual void WriteParsedArgumentsInfo(List<string> switches, string configurationFilePath)
		{
			Write("Файл конфигурации: ", ConsoleColor.Gray);
			WriteLn(string.IsNullOrEmpty(configurationFilePath) ? "-" : configurationFilePath, ConsoleColor.White);
			Write("Ключи:             ", ConsoleColor.Gray);
			WriteLn(switches == null || switches.Count == 0 ? "-" : string.Join(" ", switches), ConsoleColor.Cyan);
			WriteLine();
		}

		public virtual void Write(string message, ConsoleColor? colorAsConsoleColor = null)
		{
			if (SilentMode)
				return;

			lock (_lockConsoleMethodsSync)
			{
				WriteColored(Console.Out, message, colorAsConsoleColor);
			}
		}

		public virtual void WriteLn(string message, ConsoleColor? colorAsConsoleColor = null)
		{
			Write(message + Environment.NewLine, colorAsConsoleColor);
		}

		public virtual void WriteLine()
		{
			Write(Environment.NewLine);
		}

		public virtual void WriteInfo(string message, ConsoleColor colorAsConsoleColor = ConsoleColor.Gray)
		{
			WriteLn(message, colorAsConsoleColor);
		}

		/// <summary>
		/// Written in silent mode too; to the error stream when toErrorStream is set.
		/// </summary>
		public virtual void WriteError(string message, bool toErrorStream = true, ConsoleColor colorAsConsoleColor = ConsoleColor.Red)
		{
			lock (_lockConsoleMethodsSync)
			{
				WriteColored(toErrorStream ? Console.Error : Console.Out, message + Environment.NewLine, colorAsConsoleColor);
			}
		}

		/// <summary>
		/// Waits for a key. Nothing is awaited in silent mode or when input is redirected (no one
		/// to press it).
		/// </summary>
		public virtual void PressAnyKey()
		{
			if (SilentMode || Console.IsInputRedirected)
				return;

			WriteLn("Нажмите любую клавишу...", ConsoleColor.Gray);
			Console.ReadKey(true);
		}

		/// <summary>
		/// Shows the actions a worker reports (IConsoleActionsOutput): an action's line when it
		/// starts, then the same text marked done or failed; inactive actions greyed; a progress
		/// bar line with its message. The worker's UnsubscribeOutput detaches these handlers.
		/// </summary>
		public virtual void SubscribeOutput(IConsoleActionsOutput output)
		{
			if (output == null)
				throw new ArgumentNullException(nameof(output));

			OnActionInactiveDelegate inactive = (sender, message) => WriteLn(message, ConsoleColor.DarkGray);
			OnActionStartedDelegate started = (sender, message) =>
			{
				WriteLn(message, ConsoleColor.White);
				return message;
			};
			OnActionShowProgressDelegate showProgress = (sender, progressBar, message) =>
			{
				WriteLn(progressBar + " " + message, ConsoleColor.Gray);
				return message;
			};
			OnActionHideProgressDelegate hideProgress = (sender, tag) => { };
			OnActionFinishedDelegate finished = (sender, tag) => WriteLn(tag + ": OK", ConsoleColor.Green);
			OnActionFailedDelegate failed = (sender, tag) => WriteError(tag + ": ошибка", false);

			output.OnActionInactiveEventHandler += inactive;
			output.OnActionStartedEventHandler += started;
			output.OnActionShowProgressEventHandler += showProgress;
			output.OnActionHideProgressEventHandler += hideProgress;
			output.OnActionFinishedEventHandler += finished;
			output.OnActionFailedEventHandler += failed;

			output.UnsubscribeOutput = () =>
			{
				output.OnActionInactiveEventHandler -= inactive;
				output.OnActionStartedEventHandler -= started;
				output.OnActionShowProgressEventHandler -= showProgress;
				output.OnActionHideProgressEventHandler -= hideProgress;
				output.OnActionFinishedEventHandler -= finished;
				output.OnActionFailedEventHandler -= failed;
			};
		}

		private static void WriteColored(System.IO.TextWriter writer, string message, ConsoleColor? color)
		{
			if (color == null)
			{
				writer.Write(message);
				return;
			}

			var previous = Console.ForegroundColor;
			Console.ForegroundColor = color.Value;
			try
			{
				writer.Write(message);
				writer.Flush();
			}
			finally
			{
				Console.ForegroundColor = previous;
			}
		}
	}
}
