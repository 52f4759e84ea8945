/*
 * Turns flowchart macro code into a Windows Workflow Foundation activity, validates it, and runs
 * it to produce a macro result. The static Calculate overloads all end in Calculate(Activity,
 * FlowchartMacroContext). That method brackets the run with OnMacroRunning and OnMacroComplete on
 * the MacroContext, picks WorkflowApplication, synchronous WorkflowInvoker or asynchronous
 * WorkflowInvoker by context.Mode, and reads the "Result" output argument. A
 * FlowchartMacroReturnException carried by an abort is turned into a returned value rather than a
 * failure. Instance members keep a validated root activity for the current Code and validate again
 * before calculating whenever IsCompiled is false.
 */
using System;
using System.Activities;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using SelroLia.DOCs.Model.Diagnostics;
using SelroLia.DOCs.Model.Internal.Macros;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.Flowchart.Managers;
using SelroLia.DOCs.Model.Macros.Flowchart.Managers.Activities;

namespace SelroLia.DOCs.Model.References.Macros.MacroFlowchart
{
	using Resources = SelroLia.DOCs.Resources;
	public sealed class FlowchartMacroManager : IDisposable
	{
		/// <summary>
		/// Name of the workflow output argument taken as the macro result; a run whose outputs lack
		/// it yields null.
		/// </summary>
		private static readonly string Result = "Result";

		private string _code;
		/// <summary>
		/// Set only by a Validate call that finds no errors; Clear and failed validations reset it
		/// to null.
		/// </summary>
		private Activity _rootActivity;

		public static System.Activities.Validation.ValidationResults Validate(string code)
		{
			Activity rootActivity;
			return Validate(code, out rootActivity);
		}

		/// <summary>
		/// Throws ArgumentNullException for null code; the loaded activity is handed back through
		/// the out parameter so callers can reuse it without loading it again.
		/// </summary>
		public static System.Activities.Validation.ValidationResults Validate(string code, out Activity activity)
		{
			if (code == null)
				throw new ArgumentNullException(nameof(code));

			activity = ActivityManager.Load(code, true, true);

			var settings = new System.Activities.Validation.ValidationSettings();
			// A load that yields no activity is reported as a ValidationException instead of being
			// passed to ActivityValidationServices.
			if (activity == null)
				throw new ValidationException("activity");
			return System.Activities.Validation.ActivityValidationServices.Validate(activity, settings);
		}

		public static void ValidateAndThrowOnError(string name, string code)
		{
			var validationResults = Validate(code);

			// Only errors fail here; results that contain warnings alone pass.
			if (validationResults.Errors.Count > 0)
				throw new FlowchartMacroValidationException(name, validationResults);
		}

		public static object Calculate(string code, MacroContext context)
		{
			return Calculate(code, context, null);
		}

		public static object Calculate(string code, MacroContext context, object[] parameters)
		{
			FlowchartMacroContext flowchartContext = new FlowchartMacroContext(context, parameters);
			return Calculate(code, flowchartContext);
		}

		/// <summary>
		/// Loads the activity again on every call, unlike the instance Calculate, which reuses the
		/// cached activity.
		/// </summary>
		public static object Calculate(string code, FlowchartMacroContext context)
		{
			if (code == null)
				throw new ArgumentNullException(nameof(code));

			var activity = ActivityManager.Load(code, true, true);
			return Calculate(activity, context);
		}

		public static object Calculate(Activity rootActivity, FlowchartMacroContext context)
		{
			if (rootActivity == null)
				throw new ArgumentNullException(nameof(rootActivity));

			if (context == null)
				throw new ArgumentNullException(nameof(context));

			// The MacroContext comes from the provider, and every exit path below reports
			// completion to it.
			MacroContext macroContext = context.MacroProvider.Context;
			try
			{
				macroContext.OnMacroRunning();

				object result = RunMacro(rootActivity, context);
				return ProcessResult(macroContext, result);
			}
			catch (FlowchartMacroReturnException exception)
			{
				// A return exception that reaches this point is treated as a normal finish, so its
				// value is converted and completion is reported with false.
				return ProcessResult(macroContext, exception.Result);
			}
			catch
			{
				// Any other failure reports completion with true, then rethrows with the original
				// stack.
				macroContext.OnMacroComplete(true);
				throw;
			}
		}

		private static object ProcessResult(MacroContext macroContext, object result)
		{
			// The raw workflow value goes through MacroManager.ConvertProxyValue before success is
			// signalled.
			result = MacroManager.ConvertProxyValue(result);
			macroContext.OnMacroComplete(false);
			return result;
		}

		private static object RunMacro(Activity rootActivity, FlowchartMacroContext context)
		{
			object result = null;

			// A mode outside the three cases runs nothing and returns null.
			switch (context.Mode)
			{
				case FlowchartMacroWorkflowExecuteMode.Application:
					result = RunApplication(rootActivity, context);
					break;
				case FlowchartMacroWorkflowExecuteMode.Invoker:
					result = RunInvoker(rootActivity, context);
					break;
				case FlowchartMacroWorkflowExecuteMode.InvokerAsync:
					result = RunInvokerAsync(rootActivity, context);
					break;
			}

			return result;
		}

		private static object RunApplication(Activity rootActivity, FlowchartMacroContext context)
		{
			// WorkflowApplication reports through callbacks, so the calling thread blocks on this
			// event until Completed or Aborted sets it.
			using (ManualResetEvent resetEvent = new ManualResetEvent(false))
			{
				WorkflowApplication application = new WorkflowApplication(rootActivity);
				// Registering the context as an extension lets activities inside the workflow
				// reach it.
				application.Extensions.Add(context);

				object result = null;

				WorkflowApplicationUnhandledExceptionEventArgs exceptionArgs = null;

				application.Completed = (e) =>
				{
					if (e.Outputs.Count > 0 && e.Outputs.TryGetValue(Result, out var outputResult))
						result = outputResult;
					resetEvent.Set();
				};
				application.Aborted = (e) =>
				{
					// An abort whose reason is a return exception supplies the result; other
					// aborts leave result null.
					if (e.Reason != null && e.Reason is FlowchartMacroReturnException exception)
						result = exception.Result;
					resetEvent.Set();
				};
				application.OnUnhandledException = (e) =>
				{
					exceptionArgs = e;
					// Returning Abort makes the Aborted callback run and release the wait; the
					// captured arguments are then turned into a MacroException on the calling
					// thread.
					return UnhandledExceptionAction.Abort;
				};

				application.Run();
				resetEvent.WaitOne();

				if (exceptionArgs != null)
					throw new MacroException(
						$"Source: {(exceptionArgs.ExceptionSource != null ? exceptionArgs.ExceptionSource.ToString() : exceptionArgs.ExceptionSourceInstanceId)}\nMessage: {exceptionArgs.UnhandledException.Message}",
						exceptionArgs.UnhandledException.InnerException);

				return result;
			}
		}

		/// <summary>
		/// Marks the method as non-user code for the debugger, which matters here because a return
		/// abort is caught as an ordinary exception.
		/// </summary>
		[System.Diagnostics.DebuggerNonUserCode]
		private static object RunInvoker(Activity rootActivity, FlowchartMacroContext context)
		{
			WorkflowInvoker invoker = new WorkflowInvoker(rootActivity);
			invoker.Extensions.Add(context);

			object result = null;

			try
			{
				// Invoke runs the workflow on the calling thread and returns its output arguments.
				IDictionary<string, object> outputs = invoker.Invoke();

				if (outputs.Count > 0 && outputs.TryGetValue(Result, out var outputResult))
					result = outputResult;
			}
			catch (WorkflowApplicationAbortedException exception)
			{
				var ae = exception.InnerException;

				// Only an abort whose inner exception is a return exception becomes a result; any
				// other abort is rethrown unchanged.
				if (ae != null && ae is FlowchartMacroReturnException)
					result = (ae as FlowchartMacroReturnException).Result;
				else
					throw;
			}

			return result;
		}

		private static object RunInvokerAsync(Activity rootActivity, FlowchartMacroContext context)
		{
			using (ManualResetEvent resetEvent = new ManualResetEvent(false))
			{
				WorkflowInvoker invoker = new WorkflowInvoker(rootActivity);
				invoker.Extensions.Add(context);

				object result = null;
				Exception error = null;

				invoker.InvokeCompleted += (sender, e) =>
				{
					// Only InvokeCompleted releases the wait; outputs are read only when the run
					// neither faulted nor was cancelled, and a fault is kept for the calling thread.
					// As in RunInvoker, an abort caused by FlowchartMacroReturnException becomes a
					// return value.
					if (e.Error is WorkflowApplicationAbortedException && e.Error.InnerException is FlowchartMacroReturnException returnException)
						result = returnException.Result;
					else if (e.Error != null)
						error = e.Error;
					else if (!e.Cancelled && e.Outputs.Count > 0 && e.Outputs.TryGetValue(Result, out var outputResult))
						result = outputResult;
					resetEvent.Set();
				};
				// The handler is attached before InvokeAsync starts, so the completion that sets
				// the event cannot be missed.
				invoker.InvokeAsync();

				resetEvent.WaitOne();

				if (error != null)
					ExceptionDispatchInfo.Capture(error).Throw();

				return result;
			}
		}

		public string Name { get; set; }
		public string Code
		{
			get
			{
				return _code;
			}
			set
			{
				// Assigned text goes through CodeVersionConverter.TryConvert first; IsCompiled is
				// reset only when the converted text differs, so assigning the same code again
				// keeps the cached activity.
				string newValue = CodeVersionConverter.TryConvert(value);
				if (_code != newValue)
				{
					_code = newValue;
					IsCompiled = false;
				}
			}
		}
		public bool IsCompiled { get; private set; }
		/// <summary>
		/// When true, validation errors and load failures are thrown; when false, they come back
		/// inside MacroValidationResults.
		/// </summary>
		public bool AllowThrowOnValidate { get; set; }
		public IFormulaMacroCreator FormulaCreator { get; set; }

		public MacroValidationResults Validate()
		{
			try
			{
				// A null _code makes the static Validate throw, and the catch below turns that
				// into a result unless AllowThrowOnValidate is set.
				var validationResult = Validate(_code, out var activity);

				bool hasErrors = validationResult.Errors.Count > 0;

				// The validation exception thrown here is caught below, which clears the cache
				// before rethrowing it.
				if (AllowThrowOnValidate && hasErrors)
					throw new FlowchartMacroValidationException(Name, validationResult);

				if (hasErrors)
					Clear();
				else
				{
					_rootActivity = activity;
					IsCompiled = true;
				}
				return new MacroValidationResults(validationResult);
			}
			catch (Exception exception)
			{
				Clear();

				if (AllowThrowOnValidate)
					throw;

				return new MacroValidationResults(exception, MacroRunnerType.Flowchart);
			}
		}

		public object Calculate(MacroContext context) => Calculate(context, Array.Empty<object>());

		public object Calculate(MacroContext context, params object[] parameters)
		{
			// If validation fails without throwing, _rootActivity stays null and the static
			// Calculate throws ArgumentNullException.
			if (!IsCompiled)
				Validate();

			// Each run gets a new context that carries this manager's FormulaCreator and the given
			// parameters.
			FlowchartMacroContext flowchartContext = new FlowchartMacroContext(context, parameters)
			{
				FormulaCreator = FormulaCreator,
			};
			return Calculate(_rootActivity, flowchartContext);
		}

		public void Clear()
		{
			_rootActivity = null;
			IsCompiled = false;
		}

		public void Dispose()
		{
			// The manager disposes FormulaCreator when it implements IDisposable, so a creator
			// should not be shared with code that outlives the manager.
			Clear();
			(FormulaCreator as IDisposable)?.Dispose();
			GC.SuppressFinalize(this);
		}
	}

	[Serializable]
	public class FlowchartMacroReturnException : Exception
	{
		/// <summary>
		/// Holds the value that a flowchart returns early; the run methods read Result from it when
		/// it arrives as an abort reason or as the inner exception of an abort.
		/// </summary>
		public FlowchartMacroReturnException(object result)
		{
			Result = result;
		}

		public object Result { get; private set; }
	}

	/// <summary>
	/// Исключение, возникающее при ошибках проверки блок-схемы
	/// </summary>
	[Serializable]
	public class FlowchartMacroValidationException : ModelException
	{
		private readonly System.Activities.Validation.ValidationResults _validationResults;

		/// <summary>
		/// Создаёт новый экземпляр класса <see cref="FlowchartMacroValidationException"/>.
		/// </summary>
		public FlowchartMacroValidationException()
		{
		}

		/// <summary>
		/// Создаёт новый экземпляр класса <see cref="FlowchartMacroValidationException"/>.
		/// </summary>
		/// <param name="macro">Имя блок-схемы</param>
		/// <param name="validationResults">Результаты проверки блок-схемы</param>
		public FlowchartMacroValidationException(string macro, System.Activities.Validation.ValidationResults validationResults)
			: base(GetMessage(macro))
		{
			_validationResults = validationResults;
		}

		public override string ErrorDetails
		{
			get
			{
				// Falls back to the base details when there are no results or both lists are
				// empty; otherwise it lists errors first, then warnings.
				if (_validationResults == null || _validationResults.Errors.Count + _validationResults.Warnings.Count == 0)
					return base.ErrorDetails;

				var sb = new System.Text.StringBuilder();
				foreach (var error in _validationResults.Errors)
					GenerateErrorDescription(sb, error);
				foreach (var warning in _validationResults.Warnings)
					GenerateErrorDescription(sb, warning);
				return sb.ToString();
			}
		}

		/// <summary>
		/// Результат выполнения проверки
		/// </summary>
		public System.Activities.Validation.ValidationResults ValidationResults => _validationResults;
		/// <summary>
		/// The message combines the macro name with the shared macro validation error text.
		/// </summary>
		private static string GetMessage(string macro) => MacroValidationException.GetMessage(macro, Resources.Strings.Messages.MacroValidationError);

		private static void GenerateErrorDescription(System.Text.StringBuilder sb, System.Activities.Validation.ValidationError error)
		{
			// Each entry gives the kind and Id, then the source display name and class when a
			// source exists, then the property when known, then the message on its own line.
			sb
				.AppendFormat("{0} - Id: {1}",
					error.IsWarning ? Resources.Strings.Texts.WarningText : Resources.Strings.Texts.Error,
					error.Id);
			if (error.Source != null)
				sb
					.AppendFormat(" - \"{0}\"", error.Source.DisplayName).AppendLine()
					.AppendFormat("{0}: {1}", Resources.Strings.Texts.Class, error.Source.GetType().FullName);
			if (error.PropertyName != null)
				sb.AppendLine().AppendFormat("{0}: {1}", Resources.Strings.Texts.PropertyText, error.PropertyName);
			sb.AppendLine().AppendLine(error.Message);
		}

		/// <summary>
		/// Получает строку описания ошибки проверки.
		/// </summary>
		/// <param name="error">Ошибка при проверке</param>
		/// <returns>Описание ошибки проверки</returns>
		public static string GetDescription(System.Activities.Validation.ValidationError error)
		{
			if (error == null)
				throw new ArgumentNullException(nameof(error));

			// Builds a one-line form: kind, Id, the quoted source name only when a source exists,
			// then the message.
			return $"{(error.IsWarning ? Resources.Strings.Texts.WarningText : Resources.Strings.Texts.Error)}: {error.Id}{(error.Source == null ? string.Empty : $" - \"{error.Source.DisplayName}\"")} {error.Message}";
		}
	}
}
